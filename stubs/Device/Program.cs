// Stands in for the phone in a terminal: starts the app, then reads commands from standard input and prints the screen after each.
using System;

namespace ObviLin.Device
{
    static class Program
    {
        static int Main(string[] args)
        {
            using (var phone = new Phone())
            {
                phone.Start();
                Console.Write(phone.Screen());
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    Console.WriteLine("> " + line);
                    var screen = phone.Run(line);
                    if (screen == null)
                    {
                        break;
                    }
                    Console.Write(screen);
                }
            }
            return 0;
        }
    }
}
