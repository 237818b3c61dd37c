/*
 * Extension methods on ApiWrapper report login state and build a UserModel for the current user,
 * copying permissions from the matching role in MockData. Both return tuples with an error
 * message, not exceptions, when no device is given.
 */
using System.Linq;
using JALTETOR.Model.Api;

namespace JALTETOR.Model.Models.User
{
  internal static class UsersRepository
  {
    internal static (bool loggedIn, string error) IsLoggedIn(this ApiWrapper device)
    {
      if (device == null)
        return (false, "No device selected");

      (bool getUserSuccess, dynamic user, string getUserError) = device.GetCurrentUser();
      // The fetched user is discarded; login state is only whether GetCurrentUser succeeded.
      return (getUserSuccess, getUserError);
    }

    internal static (bool loggedIn, UserModel user, string error) GetCurrentUserModel(this ApiWrapper device)
    {
      if (device == null)
        return (false, null, "No device selected");

      (bool getUserSuccess, dynamic user, string getUserError) = device.GetCurrentUser();

      if (getUserSuccess)
      {
        // Single throws unless exactly one role has the user's UserRoleId.
        dynamic userRole = MockData.UserRoles.Single(role => role.Id == user.UserRoleId);
        var userPermissions = new System.Collections.Generic.List<UserPermission>();

        // Each dynamic permission is cast to UserPermission by the foreach.
        foreach (UserPermission permission in userRole.Permissions)
          userPermissions.Add(permission);

        var finalUser = getUserSuccess
          ? new UserModel(user.Id, user.Name, userPermissions)
          : null;

        return (getUserSuccess, finalUser, getUserError);
      }

      return (getUserSuccess, null, getUserError);
    }
  }
}
