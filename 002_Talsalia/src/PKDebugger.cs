using System;

namespace Talsalia
{
    public static class PKDebugger
    {
        public static void ConsoleOutput(string tekst)
        {
#if DEBUG
            Console.WriteLine(tekst);
#endif
        }
    }
}
