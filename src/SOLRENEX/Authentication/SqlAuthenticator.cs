/*
 * Gives database authenticators a shared base: subclasses supply authentication, permission
 * loading and ticket refresh, while the base supplies avatar helpers. These helpers turn the
 * "image" column of the current reader row into a picture and otherwise fall back to a built-in
 * picture chosen by gender.
 */
using SOLRENEX.Authentication.Properties;
using System;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;

namespace SOLRENEX.Authentication
{
    public abstract class SqlAuthenticator : DbConnector, IAuthenticator
    {

        #region IAuthenticator members
        public abstract AuthenticationResult GetAuthentization(String loginName, String password);

        public abstract ResourcePermissions LoadUserPermissions(User user);
        #endregion

        public abstract UserTicket RefreshTicket(UserTicket actualTicket);

        public SqlAuthenticator() : base() { }
        public SqlAuthenticator(String connectionString) : base(connectionString) { }

        public static Image FemaleUserImage { get { return Resources.User_Female_Filled_64; } }
        public static Image MaleUserImage { get { return Resources.User_Male_Filled_64; } }
        public static Image NeutralUserImage { get { return Resources.Gender_Neutral_User_64; } }

        /// <summary>
        /// Uses the stored picture and takes the gender picture only when the row yields none,
        /// whether the column is missing, null, empty or not a readable image.
        /// </summary>
        protected static Image GetAvatar(DbDataReader reader, Gender gender)
        {
            return GetAvatarFromDbDataReader(reader) ?? GetAvatarByGender(gender);
        }

        protected static Image GetAvatarFromDbDataReader(DbDataReader reader)
        {
            Image img = null;
            try
            {
                // GetOrdinal throws when the row has no "image" column, and the catch below turns
                // that into a null result instead of an error.
                int imageColumn = reader.GetOrdinal("image");
                if (!reader.IsDBNull(imageColumn))
                {
                    byte[] imgBytes = (byte[])reader["image"];
                    if (imgBytes != null && imgBytes.Length > 0)
                    {
                        using (MemoryStream stream = new MemoryStream(imgBytes))
                        using (Bitmap loaded = new Bitmap(stream))
                        {
                            // A Bitmap built on a stream needs that stream open for its whole
                            // lifetime, so the picture is copied into a new Bitmap that no longer
                            // depends on the MemoryStream disposed here.
                            img = new Bitmap(loaded);
                        }
                    }
                }
            }
            catch (Exception)
            {
                img = null;
            }
            return img;
        }

        public static Image GetAvatarByGender(Gender gender)
        {
            Image img = null;
            try
            {
                // NotKnown, NotApplicable and any value outside the enum all get the neutral
                // picture.
                switch (gender)
                {
                    case Gender.Male:
                        img = MaleUserImage;
                        break;
                    case Gender.Female:
                        img = FemaleUserImage;
                        break;
                    default:
                        img = NeutralUserImage;
                        break;
                }
            }
            catch (Exception)
            {
                img = null;
            }
            return img;
        }
    }
}
