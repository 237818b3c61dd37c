/*
 * Stores a user's id, name and permission list, and maps a task id to the permission that task
 * needs. The mapping comes from one fixed static table, so a task with no entry in it has no
 * permission.
 */
using System.Collections.Generic;
using JALTETOR.Model.Services;

namespace JALTETOR.Model.Models.User
{
    public class UserModel
    {
        #region Dictionaries

        /// <summary>
        /// Shared by all instances and only ever read. Only the six task ids listed here have a
        /// permission, so any other task id makes TaskToPermission return false.
        /// </summary>
        private static Dictionary<eTaskId, UserPermission> _taskToPermission = new Dictionary<eTaskId, UserPermission>
        {
            { eTaskId.SetUp, UserPermission.SetUp },
            { eTaskId.Monitor, UserPermission.Monitor },
            { eTaskId.Maintain, UserPermission.Maintain },
            { eTaskId.ExploreDevice, UserPermission.ExploreDevice },
            { eTaskId.TransferConfiguration, UserPermission.TransferConfiguration },
            { eTaskId.CheckConnectivity, UserPermission.CheckConnectivity },
        };

        #endregion

        #region C'tor

        public UserModel(string id, string name, List<UserPermission> permissions)
        {
            Id = id;
            Name = name;
            // The caller's list is stored as the same reference, so later changes the caller makes
            // to it show through Permissions.
            Permissions = permissions;
        }

        #endregion

        #region Properties

        public string Id { get; }

        public string Name { get; }

        public List<UserPermission> Permissions { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false and leaves permission at its default value when the task has no entry,
        /// which is how TryGetValue behaves.
        /// </summary>
        public static bool TaskToPermission(eTaskId task, out UserPermission permission)
        {
            return  _taskToPermission.TryGetValue(task, out permission);
        }

        #endregion
    }
}
