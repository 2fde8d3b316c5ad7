/*
 * Holds the user's name, email and key, and raises PropertyChanged from each setter so bound UI
 * updates. The data is stored as XML in UserData.xml under the application data folder. Save
 * overwrites that file with the current instance. The static Load reads it back and falls back to
 * a new empty instance on any failure, so callers always get a non-null object.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using PhotoLib;

namespace ElroRio
{
    public class UserData : INotifyPropertyChanged
    {
        private string firstName;
        private string lastName;
        private string email;
        /// <summary>
        /// Starts empty while the other fields start null, so a fresh instance reports UserKey as
        /// "".
        /// </summary>
        private string userKey = "";

        /// <summary>
        /// Static, so the path is cached once and shared by every instance.
        /// </summary>
        private static string userFile;

        #region Accessors

        public string FirstName
        {
            get { return firstName; }
            set
            {
                firstName = value;
                Notify("FirstName");
            }
        }

        public string LastName
        {
            get { return lastName; }
            set
            {
                lastName = value;
                Notify("LastName");
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                email = value;
                Notify("Email");
            }
        }

        public string UserKey
        {
            get { return userKey; }
            set
            {
                userKey = value;
                Notify("UserKey");
            }
        }

        static string UserFile
        {
            get
            {
                // The path is built once per process. ClassIO.AppDataFolder creates the folder on
                // first use, so Save does not fail for a missing directory.
                if (string.IsNullOrEmpty(userFile))
                {
                    userFile = System.IO.Path.Combine(ClassIO.AppDataFolder, "UserData.xml");
                }
                return userFile;
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public void Save()
        {
            XmlSerializer xs = new XmlSerializer(typeof(UserData));

            // File.Create truncates an existing file, so each Save replaces the previous contents
            // completely.
            using (FileStream fs = File.Create(UserFile))
            {
                xs.Serialize(fs, this);
            }
        }

        public static UserData Load()
        {
            UserData ud = null;
            XmlSerializer xs = new XmlSerializer(typeof(UserData));

            try
            {
                using (FileStream fs = File.OpenRead(UserFile))
                {
                    // XmlSerializer builds the object through its public setters, so each one
                    // raises PropertyChanged, but nothing is subscribed yet.
                    ud = (UserData)xs.Deserialize(fs);
                }
            }
            catch
            {
                // Any failure, such as a missing file, an unreadable file or malformed XML, yields
                // a blank instance instead of an error.
                ud = new UserData();
            }
            return ud;
        }
    }
}
