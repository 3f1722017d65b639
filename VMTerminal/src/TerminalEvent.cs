/*
 * Declares the size-increase event delegate, taking sender and SizeIncreEventArgs.
 */
namespace VMTerminal
{
    internal delegate void SizeIncreEventHandler(object sender, SizeIncreEventArgs Args);
}//end namespace
