using System.Management;

namespace Business
{
    public static class GroupBusiness
    {

        private static string USERS_GROUP_SID = "S-1-5-32-545";
        private static string DEFAULT_USER_GROUP_NAME = "Users";

        public static string GetUsersGroupName()
        {
            string userGroupName = string.Empty;

            try
            {
                // Looked up by the well-known Users SID, since the group name differs between
                // Windows languages.
                ManagementObjectSearcher groupSearcher = new ManagementObjectSearcher("root/CIMV2","SELECT Name FROM Win32_Group WHERE LocalAccount = True AND SID = '"+ USERS_GROUP_SID+"'");
                foreach (ManagementObject mgrObj in groupSearcher.Get())
                {
                    userGroupName = Util.GetValue(mgrObj["Name"]);
                    break;
                }
            }
            catch
            {
                // The default applies only when the query throws. If it returns no rows, the
                // result stays empty.
                userGroupName = DEFAULT_USER_GROUP_NAME;
            }
            return userGroupName;

        }
    }
}
