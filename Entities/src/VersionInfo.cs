/*
 * Carries one flag saying whether an update is required.
 */
namespace Entities
{
    public class VersionInfo
    {
        public bool RequiresUpdate { get; set; }
    }
}
