/*
 * Supplies fixed in-memory sample data for jobs, templates, users and user roles as static fields
 * holding anonymous objects typed as dynamic. Records link to each other only through string ids:
 * a job's TemplateId matches a template Id, and a user's UserRoleId matches a role Id whose
 * Permissions list holds UserPermission values. CurrentJob and CurrentUser are writable static
 * fields shared by every caller. Static initializers run in textual order, so each collection and
 * current pointer must stay below the records it references.
 */
using JALTETOR.Model.Models.User;

namespace JALTETOR.Model.Api
{
    public class MockData
    {
        #region Jobs
        /// <summary>
        /// Typed as dynamic, so property names bind at runtime; a misspelled member such as
        /// TemplateID compiles but throws when read.
        /// </summary>
        public static readonly dynamic Job1 = new
        {
            Id = "1",
            DisplayName = "First Test",
            TemplateId = "2"
        };

        public static readonly dynamic Job2 = new
        {
            Id = "2",
            DisplayName = "6er Kasten",
            TemplateId = "2"
        };
        public static readonly dynamic Job3 = new
        {
            Id = "3",
            DisplayName = "8er Kasten",
            TemplateId = "2"
        };
        public static readonly dynamic Job4 = new
        {
            Id = "4",
            DisplayName = "Bundle Counter Test",
            TemplateId = "1"
        };

        /// <summary>
        /// Built from the four job fields during type initialization; moved above them, its entries
        /// would be null. Job1 to Job3 share TemplateId "2" and Job4 uses "1".
        /// </summary>
        public static readonly System.Collections.Generic.List<dynamic> Jobs = new System.Collections.Generic.List<dynamic>()
        {
            Job1, Job2, Job3, Job4
        };

        /// <summary>
        /// Not readonly, so assigning another job changes it for every reader; it starts at Job3
        /// ("8er Kasten", template "2").
        /// </summary>
        public static dynamic CurrentJob = Job3;
        #endregion

        #region Templates
        public static readonly dynamic Template1 = new
        {
            Id = "1",
            Name = "Bundle Counter",
            Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit."
        };

        public static readonly dynamic Template2 = new
        {
            Id = "2",
            Name = "Beer Bottle Counter",
            Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit."
        };

        /// <summary>
        /// Template2 (Id "2") is the one referenced by three of the four jobs.
        /// </summary>
        public static readonly System.Collections.Generic.List<dynamic> Templates = new System.Collections.Generic.List<dynamic>()
        {
            Template1, Template2
        };
        #endregion

        #region Users
        public static readonly dynamic User1 = new
        {
            Id = "1",
            Name = "Admin",
            UserRoleId = "1"
        };
        public static readonly dynamic User2 = new
        {
            Id = "2",
            Name = "Maintainer",
            UserRoleId = "2"
        };
        public static readonly dynamic User3 = new
        {
            Id = "3",
            Name = "User",
            UserRoleId = "3"
        };
        public static readonly dynamic UserRelease = new
        {
            Id = "4",
            Name = "Username",
            UserRoleId = "4"
        };
        public static readonly dynamic UserFirmwareUpdate = new
        {
            Id = "5",
            Name = "FirmwareUpdateUser",
            UserRoleId = "5"
        };
        public static readonly dynamic UserSoftwareUpdate = new
        {
            Id = "6",
            Name = "SoftwareUpdateUser",
            UserRoleId = "6"
        };
        /// <summary>
        /// User1 must stay first because CurrentUser takes index 0.
        /// </summary>
        public static readonly System.Collections.Generic.List<dynamic> Users = new System.Collections.Generic.List<dynamic>()
        {
            User1, User2, User3, UserRelease, UserFirmwareUpdate, UserSoftwareUpdate
        };

        /// <summary>
        /// Users[0] resolves to User1 (Admin, role "1") only because Users is initialized earlier
        /// in textual order; placed above it, Users would still be null and type initialization
        /// would throw.
        /// </summary>
        public static dynamic CurrentUser = Users[0];
        #endregion

        #region UserRoles
        /// <summary>
        /// Id "1" matches User1's UserRoleId and carries the largest permission set here, six
        /// values.
        /// </summary>
        public static readonly dynamic UserRoleAdmin = new
        {
            Id = "1",
            Permissions = new System.Collections.Generic.List<UserPermission>()
            {
                UserPermission.SetUp,
                UserPermission.Monitor,
                UserPermission.Maintain,
                UserPermission.ExploreDevice,
                UserPermission.TransferConfiguration,
                UserPermission.CheckConnectivity
            }
        };
        public static readonly dynamic UserRoleDefault = new
        {
            Id = "3",
            Permissions = new System.Collections.Generic.List<UserPermission>()
            {
                UserPermission.Monitor,
                UserPermission.ExploreDevice
            }
        };
        public static readonly dynamic UserRoleFirmwareUpdate = new
        {
            Id = "5",
            Permissions = new System.Collections.Generic.List<UserPermission>()
            {
                UserPermission.Maintain
            }
        };
        /// <summary>
        /// Empty Permissions list, so any check for a UserPermission on role "6" finds nothing.
        /// </summary>
        public static readonly dynamic UserRoleSoftwareUpdate = new
        {
            Id = "6",
            Permissions = new System.Collections.Generic.List<UserPermission>()
        };
        /// <summary>
        /// Declared after the other roles but still above UserRoles, so it is initialized before
        /// the list reads it.
        /// </summary>
        public static readonly dynamic UserRoleMaintainer = new
        {
            Id = "2",
            Permissions = new System.Collections.Generic.List<UserPermission>()
            {
                UserPermission.Maintain,
                UserPermission.ExploreDevice,
                UserPermission.TransferConfiguration,
                UserPermission.CheckConnectivity
            }
        };
        public static readonly dynamic UserRoleRelease = new
        {
            Id = "4",
            Permissions = new System.Collections.Generic.List<UserPermission>()
            {
                UserPermission.SetUp,
                UserPermission.Monitor,
                UserPermission.Maintain,
                UserPermission.CheckConnectivity,
                UserPermission.TransferConfiguration
            }
        };
        /// <summary>
        /// List order follows Ids 1 to 6, so UserRoles[i] has Id i+1 (index 3 is Release, Id "4")
        /// even though declaration order differs. The Permissions lists are mutable and shared by
        /// reference, so changing one affects every reader.
        /// </summary>
        public static readonly System.Collections.Generic.List<dynamic> UserRoles = new System.Collections.Generic.List<dynamic>()
        {
            UserRoleAdmin, UserRoleMaintainer, UserRoleDefault, UserRoleRelease, UserRoleFirmwareUpdate, UserRoleSoftwareUpdate
        };
        #endregion
    }
}
