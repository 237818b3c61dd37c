/*
 * These names match eTaskId members but not their numbers, e.g. Monitor is 1 here and 19 there.
 */
namespace JALTETOR.Model.Models.User
{
    public enum UserPermission
    {
        SetUp = 0,
        Monitor = 1,
        Maintain = 2,
        ExploreDevice = 3,
        TransferConfiguration = 4,
        CheckConnectivity = 5
    }
}
