/*
 * Handler signature for events that pass a ValueChangedEventArgs<T> holding the typed value.
 */
namespace Bravorio.Common
{
    public delegate void ValueChangedEventHandler<T>(object sender, ValueChangedEventArgs<T> e);
}
