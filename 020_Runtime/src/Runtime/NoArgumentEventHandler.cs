/*
 * Defines a public delegate for events that carry no arguments and return nothing.
 */
namespace Ilrun
{
    public delegate void NoArgumentEventHandler();
}
