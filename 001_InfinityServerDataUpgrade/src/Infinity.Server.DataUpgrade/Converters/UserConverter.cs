/*
 * Copies an old user into the shared User, reusing the username as the full name and carrying the
 * stored password and salt straight across. The result is marked not manual.
 */
namespace Infinity.Server.DataUpgrade
{
    using System;

    using Infinity.Shared.Dtos;

    public static class UserConverter
    {
        public static User Convert(Dtos.User user)
        {
            var returnUser = new User();
            returnUser.Id = user.ID;
            returnUser.FullName = user.Username;
            returnUser.IsManual = false;
            returnUser.Password = user.Password;
            returnUser.Salt = user.Salt;
            returnUser.Username = user.Username;
            returnUser.Email = user.Email;
            return returnUser;
        }
    }
}
