/*
 * Defines the administrator account contract used by the web services: checking a username and
 * password, managing accounts and their passwords, and finding accounts by username or Guid.
 * Several members report success as a bool instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using ProtectorNet.Db;

namespace SystemManagementWeb
{
    public interface IAuth
    {
        bool Authenticate(string username, string password);
        bool Add(Administrator administrator, string password);
        void Remove(Administrator administrator);
        bool ChangePassword(Administrator admin, string currentPassword, string newPassword);
        bool Update(Guid id, UpdateAdministrator request);
        Administrator GetAdmin(string username);
        Administrator GetAdmin(Guid guid);
        IList<Administrator> List();
    }
}
