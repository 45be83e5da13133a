/*
 * Blocks the calling thread forever by sleeping the maximum interval over and over.
 */
using System;
using System.Threading;

namespace Talretor.Util.Application
{
    public class AppHelper
    {
        public static void EndlessLoop()
        {
            while (true) {
                Thread.Sleep(Int32.MaxValue);
            }
        }
    }
}
