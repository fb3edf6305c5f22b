/*
 * Outcomes of a tag write, with None the default value 0.
 */
namespace Evrovo.Xamarin.Shared.Dependencies.Interfaces
{
    public enum TagWriteResult
    {
        None,
        Success,
        TagNotWritable,
        Failed,
        NotEnoughSpaceOnTag
    }
}
