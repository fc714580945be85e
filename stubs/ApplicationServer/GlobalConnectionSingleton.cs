// Stands in for the back-end application server that the site reaches through Landmark.ServiceAgents.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Landmark.Domain.MainModule.Entities;

namespace Landmark.ServiceAgents
{
    /// <summary>
    /// Holds the site's active connection, read at first use from stubs/data/connection.xml,
    /// and checks logons against the stored users and web users.
    /// </summary>
    public class GlobalConnectionSingleton
    {
        private static readonly object Sync = new object();
        private static GlobalConnectionSingleton _instance;

        private LandmarkConnection _activeConnection;

        private GlobalConnectionSingleton()
        {
            string path = DataStore.Instance.DataFolder == null ? null : Path.Combine(DataStore.Instance.DataFolder, "connection.xml");
            if (path == null || !File.Exists(path))
                throw new FileNotFoundException("The connection file stubs/data/connection.xml was not found.");
            LandmarkConnection connection = LandmarkConnection.FromXML(File.ReadAllText(path));
            if (connection.UserID == 0)
                connection.UserID = connection.DefaultLoginUserID;
            if (string.IsNullOrEmpty(connection.UserName))
            {
                User user = DataStore.Instance.GetById<User>(connection.UserID);
                connection.UserName = user == null ? null : user.UserName;
            }
            _activeConnection = connection;
        }

        public static GlobalConnectionSingleton GetInstance()
        {
            lock (Sync)
            {
                if (_instance == null)
                    _instance = new GlobalConnectionSingleton();
                return _instance;
            }
        }

        public LandmarkConnection ActiveConnection
        {
            get
            {
                lock (Sync)
                {
                    return _activeConnection;
                }
            }
        }

        public void SetActiveConnectionFromXML(string xml)
        {
            LandmarkConnection connection = LandmarkConnection.FromXML(xml);
            lock (Sync)
            {
                _activeConnection = connection;
            }
        }

        /// <summary>
        /// The agent of the user the active connection is logged on as, or null.
        /// </summary>
        public Agent GetLoggedInAgent()
        {
            User user = DataStore.Instance.GetById<User>(ActiveConnection.UserID);
            if (user == null || user.AgentId.GetValueOrDefault() == 0)
                return null;
            return DataStore.Instance.GetById<Agent>(user.AgentId.Value);
        }

        /// <summary>
        /// Checks the connection's user name and password: a name with "@" is the e-mail of
        /// an active, validated web user, any other name the user name of a user. The answer is a copy
        /// of the connection with UserID/WebUserID and LoginAttempResult/LoginFailureReason
        /// set. With keepActiveConnection false a successful logon also becomes the active
        /// connection.
        /// </summary>
        public LandmarkConnection Logon(LandmarkConnection connection, bool keepActiveConnection)
        {
            LandmarkConnection result = connection.GetClone();
            result.Password = null;
            result.LoginAttempResult = false;
            result.LoginFailureReason = "The user name or password provided is incorrect.";
            string name = (connection.UserName ?? string.Empty).Trim();
            string password = connection.Password ?? string.Empty;

            if (name.Contains("@"))
            {
                WebUser webUser = DataStore.Instance.FirstOrDefault<WebUser>(x => LandmarkPresentationServices.SameText(x.Email, name));
                if (webUser != null && !webUser.Active)
                {
                    result.LoginFailureReason = "This account is not active.";
                }
                else if (webUser != null && !webUser.Authenticated)
                {
                    result.LoginFailureReason = "This account has not been validated yet: open the validation link that was e-mailed to it.";
                }
                else if (webUser != null && PasswordMatches(webUser, password))
                {
                    result.LoginAttempResult = true;
                    result.LoginFailureReason = string.Empty;
                    result.WebUserID = webUser.Id;
                    result.UserID = connection.DefaultLoginUserID;
                }
            }
            else
            {
                User user = DataStore.Instance.FirstOrDefault<User>(x => LandmarkPresentationServices.SameText(x.UserName, name));
                UserCredential credential = user == null ? null : DataStore.Instance.FirstOrDefault<UserCredential>(x => x.UserId == user.Id);
                if (credential != null && credential.Password == password)
                {
                    result.LoginAttempResult = true;
                    result.LoginFailureReason = string.Empty;
                    result.UserID = user.Id;
                    result.WebUserID = 0;
                }
            }

            if (result.LoginAttempResult && !keepActiveConnection)
            {
                lock (Sync)
                {
                    _activeConnection = result.GetClone();
                }
            }
            return result;
        }

        /// <summary>
        /// A hashed password (PasswordSalt 1) is "1000:" + salt + ":" + hash in hex, the hash
        /// being PBKDF2 of the password (as WebUser.ChangePassword makes it); any other is
        /// kept as typed.
        /// </summary>
        private static bool PasswordMatches(WebUser webUser, string password)
        {
            string stored = webUser.PasswordHash ?? string.Empty;
            if (webUser.PasswordSalt != 1)
                return stored.Length > 0 && stored == password;

            string[] parts = stored.Split(':');
            int iterations;
            if (parts.Length != 3 || !int.TryParse(parts[0], out iterations))
                return false;
            byte[] salt = FromHex(parts[1]);
            byte[] expected = FromHex(parts[2]);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(expected.Length).SequenceEqual(expected);
            }
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
