/*
 * Group name that prefixes each routing effect id in this namespace.
 */
namespace JALTETOR.Controls.Effects
{
    public class PribeRoEffectsResolutionGroupName
    {
        public const string Name = "ObsaTra";
    }
}
