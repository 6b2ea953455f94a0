using System;

// The start: loads the scene, then reads commands, one a line, from the terminal or a pipe.
var game = new Game();
Console.Write(game.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine("> " + line);
    game.Command(line);
}
