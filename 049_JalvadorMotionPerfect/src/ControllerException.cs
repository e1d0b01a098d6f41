/*
 * Exception subclass whose only constructor takes no arguments, so it adds no message or data of
 * its own.
 */
using System;

namespace Jalvador.MotionPerfect
{
    public class ControllerException : Exception
    {
        public ControllerException()
        {
        }
    }
}
