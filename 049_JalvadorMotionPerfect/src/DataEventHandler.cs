/*
 * Callback signature that receives a character buffer slice given by offset and length.
 */
namespace Jalvador.MotionPerfect
{
    public delegate void DataEventHandler(char[] buffer, int offset, int length);
}
