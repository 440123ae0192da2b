/*
 * Declares the handler signature for events that pass a sender and EcClickedEventArgs.
 */
namespace JaldaRel.CustomUI
{
    public delegate void EcClickedHandler(object sender, EcClickedEventArgs e);
}
