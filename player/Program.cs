using System;

namespace IxroDor.Player
{
    // dotnet run --project player -- PROGRAM [--width W --height H --dpi D --prefs FILE --log ...]
    // then one command a line: click NAME, press Component.Method [arg], type NAME TEXT, drag NAME x y, touch x y,
    // key KEY, wait SECONDS, show.
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: player PROGRAM [options]; programs: " + string.Join(", ", Session.Programs.Keys));
                return 1;
            }
            Session session;
            try
            {
                // Everything after the program's name is passed on as options. An unknown program
                // throws ArgumentException there, which is printed before exiting with 1.
                session = new Session(args[0], args[1..]);
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("! " + e.Message);
                return 1;
            }
            Console.WriteLine(session.Opening);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Console.WriteLine(session.Run(line));
                }
                catch (Exception e)
                {
                    // Handlers called by reflection arrive wrapped, so the inner message is shown.
                    // A failed command never ends the session.
                    Console.WriteLine("! " + (e.InnerException ?? e).Message);
                }
            }
            return 0;
        }
    }
}
