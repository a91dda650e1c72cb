// Stand-in for the product's CvEntitiesMsg capability (privilege) numbers.
namespace CvEntitiesMsg
{
    public static partial class Privileges
    {
        public static partial class Capabilities
        {
            public enum EnumCapabilityTypes
            {
                DmTask = 41
            }
        }
    }
}
