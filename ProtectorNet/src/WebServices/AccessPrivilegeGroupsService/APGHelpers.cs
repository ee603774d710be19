/*
 * Checks, before a group change is saved, whether it would leave one user in two live access
 * privilege groups that assign the same reader or floor. Each public method gathers three id sets
 * for its change: users, readers and floors. It takes the side it does not change from the stored
 * group apgId and hands all three to FindConflicts. FindConflicts runs one query and returns the
 * id and name of every clashing group. The bool result only says whether that list is non-empty,
 * and nothing is written to the context.
 */
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Two access privilege groups conflict when they share a user and both assign the same reader
    /// or floor, since that user would then get two time zones for one device.
    /// </summary>
    public static class APGHelpers
    {
        public class APGConflict
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        public static bool WillNewAPGConflict(MainDatabaseContext dc, List<int> userIds, List<int> readerIds, List<int> floorIds, out List<APGConflict> conflicts)
        {
            // A new group has no id to skip, so 0 is passed and every stored group with a nonzero
            // id is checked.
            conflicts = FindConflicts(dc, 0, userIds, readerIds, floorIds);
            return conflicts.Any();
        }

        public static bool WillFloorConflictWith(MainDatabaseContext dc, int floorId, int apgId, out List<APGConflict> conflicts)
        {
            // The users come from the stored group. An unknown apgId gives an empty list, and
            // FindConflicts then reports no conflict without querying.
            var userIds = dc.AccessPrivilegeGroups.Where(a => a.Id == apgId).SelectMany(a => a.Users).Select(a => a.Id).ToList();
            conflicts = FindConflicts(dc, apgId, userIds, new List<int>(), new List<int> { floorId });
            return conflicts.Any();
        }

        public static bool WillReaderConflictWith(MainDatabaseContext dc, int readerId, int apgId, out List<APGConflict> conflicts)
        {
            var userIds = dc.AccessPrivilegeGroups.Where(a => a.Id == apgId).SelectMany(a => a.Users).Select(a => a.Id).ToList();
            conflicts = FindConflicts(dc, apgId, userIds, new List<int> { readerId }, new List<int>());
            return conflicts.Any();
        }

        public static bool WillUserConflictWith(MainDatabaseContext dc, User user, int apgId, out List<APGConflict> conflicts)
        {
            var readerIds = dc.AccessPrivilegeGroups.Where(a => a.Id == apgId).SelectMany(a => a.ReadersAssigned).Select(a => a.ReaderId).ToList();
            var floorIds = dc.AccessPrivilegeGroups.Where(a => a.Id == apgId).SelectMany(a => a.FloorsAssigned).Select(a => a.FloorId).ToList();
            conflicts = FindConflicts(dc, apgId, new List<int> { user.Id }, readerIds, floorIds);
            return conflicts.Any();
        }

        /// <summary>
        /// Live groups other than apgId holding one of the users and one of the readers or floors.
        /// </summary>
        private static List<APGConflict> FindConflicts(MainDatabaseContext dc, int apgId, List<int> userIds, List<int> readerIds, List<int> floorIds)
        {
            // Without at least one user and one reader or floor no group can clash, so the
            // database is not queried.
            if (userIds.Count == 0 || (readerIds.Count == 0 && floorIds.Count == 0))
            {
                return new List<APGConflict>();
            }
            // Users must not be deleted, but readers and floors match on id alone. Example: group
            // 5 holds live user 7 and reader 3; checking reader 3 for group 9, whose users include
            // 7, returns group 5.
            return dc.AccessPrivilegeGroups
                .Where(a => a.DeletedOn == null && a.Id != apgId
                    && a.Users.Any(u => u.DeletedOn == null && userIds.Contains(u.Id))
                    && (a.ReadersAssigned.Any(r => readerIds.Contains(r.ReaderId)) || a.FloorsAssigned.Any(f => floorIds.Contains(f.FloorId))))
                .Select(a => new APGConflict { Id = a.Id, Name = a.Name })
                .ToList();
        }
    }
}
