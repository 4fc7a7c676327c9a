// The console player: does the game engine's part. It builds the scene, runs the frames and hands the
// commands typed (or read from the file named as the first argument) to the scripts; see README.
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Scene.Load();
            var commands = new Commands(Console.Out);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (args.Length > 0) Console.WriteLine("> " + line);
                if (!commands.Run(line)) break;
            }
            return 0;
        }
    }
}
