using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace DentedPixel
{
	public class LeanDummy {}

	public class LeanPool {
		GameObject[] array;
		Queue<GameObject> oldestItems;
		int retrieveIndex = -1;
		
		/// <summary>
		/// All instances start inactive. The oldest-items queue exists only when
		/// retrieveOldestItems is true.
		/// </summary>
		public GameObject[] init(GameObject prefab, int count, Transform parent = null, bool retrieveOldestItems = true){
			this.array = new GameObject[count];
			if(retrieveOldestItems)
				oldestItems = new Queue<GameObject>();
			for(int i = 0; i < this.array.Length; i++){
				GameObject temp = GameObject.Instantiate(prefab, parent);
				temp.SetActive(false);
				array[i] = temp;
			}
			return this.array;
		}
		
		public void init(GameObject[] array, bool retrieveOldestItems = true){
			this.array = array;
			if(retrieveOldestItems)
				oldestItems = new Queue<GameObject>();
		}
		
		// Retrieves objects from stack, once every one is active retrieves an object which will be active the longest
		public GameObject retrieve(){
			// Scanning is round-robin from just after the last index handed out, covering at most
			// one full pass.
			for(int i = 0; i < this.array.Length; i++){
				retrieveIndex++;
				if(this.retrieveIndex>=this.array.Length)
					retrieveIndex = 0;
				if( !this.array[retrieveIndex].activeSelf ){
					GameObject gen = this.array[retrieveIndex];
					gen.SetActive(true);
					if(this.oldestItems!=null)
						this.oldestItems.Enqueue( gen );
					return gen;
				}
			}
			// When every item is active, the queue's head is reused and moved to the back without
			// being deactivated. Without the queue, the result is null.
			if(this.oldestItems!=null){
				GameObject gen = this.oldestItems.Dequeue();
				this.oldestItems.Enqueue(gen);
				return gen;
			}
			return null;
		}
		
		public void giveup(GameObject go){
			// Deactivating the object makes it available again to the scan in retrieve.
			go.SetActive(false);
			// It leaves the queue of active items, the rest keeping their order; retrieve queues it anew.
			if(this.oldestItems!=null)
				for(int i = this.oldestItems.Count; i > 0; i--){
					GameObject item = this.oldestItems.Dequeue();
					if(item != go)
						this.oldestItems.Enqueue(item);
				}
		}
		
	}
}
