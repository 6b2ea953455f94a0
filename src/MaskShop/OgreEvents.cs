/*
 * Static hub through which ogres and the spawner exchange request and finish notifications; each
 * Raise method does nothing without subscribers, and subscribers must unsubscribe themselves
 * because the events are static.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace MaskShop
{
    [Serializable]
    public class MaskRequestEvent : UnityEvent<MaskRequest> { }
    
    public static class OgreEvents
    {
        public static event Action<MaskRequest> OnMaskRequested;
        public static event Action OnOgreFinished;
        public static event Action<MaskRequest> OnRequestCompleted;
        
        public static void RaiseMaskRequested(MaskRequest request) => OnMaskRequested?.Invoke(request);
        public static void RaiseOgreFinished() => OnOgreFinished?.Invoke();
        public static void RaiseRequestCompleted(MaskRequest request) => OnRequestCompleted?.Invoke(request);
    }
}
