/*
 * Each constant equals its own name through nameof, so DataMembersNames.Title is "Title". Renaming
 * a constant changes its value too, and the new value must still match the property name being
 * notified.
 */
namespace EVREDOR.COM.PL.Models
{
    /// <summary>
    /// Names of the message data members, for change notifications.
    /// </summary>
    public static class DataM
    {
        public static class DataMembersNames
        {
            public const string Id = nameof(Id);
            public const string Uid = nameof(Uid);
            public const string Title = nameof(Title);
            public const string Content = nameof(Content);
            public const string CreatedDateAndTime = nameof(CreatedDateAndTime);
            public const string ModifiedDateAndTime = nameof(ModifiedDateAndTime);
        }
    }
}
