/*
 * Run increments the counter field i in an endless loop and never returns to its caller.
 */
using System.Net.Sockets;

namespace Solvelin.Ace.UI
{
    public class Tester
    {
        ulong i;

        public void Run()
        {
#warning this code will create an infinite loop
            while (true)
            {
                i++;
            }
        }
    }
}
