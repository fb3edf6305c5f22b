/*
 * Pairs a name with a version string.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Response
{
    public class Version
    {
        public string name { get; set; }
        public string version { get; set; }
    }
}
