/*
 * Declares an internal class with only an empty parameterless constructor.
 */
namespace Melreren.AlvaDex
{
    class MetadataStorage
    {
        public MetadataStorage()
        {
        }
    }
}
