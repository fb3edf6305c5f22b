/*
 * Side flags that combine, e.g. Top | Left gives 9.
 */
using System;

namespace Evrovo.Xamarin.Shared.Effects
{
    [Flags]
    public enum Directions
    {
        None = 0,
        Top = 1,
        Bottom = 2,
        Right = 4,
        Left = 8
    };
}
