/*
 * Flags partitions whose panels need reprocessing after unsaved edits in a MainDatabaseContext,
 * then reports each flagged partition to an IPanelChangeTracker resolved from the container. The
 * sync and async entry points share one path: load each customer's live partitions with their
 * panel ids, add locally loaded panels that list missed, build a customer-to-partition map of
 * false flags, and let PerformChangeTracking flip flags from relationship and entity changes.
 * TrackChanges is the only place a flag becomes true, and it ignores any customer and partition
 * pair that the map does not already contain. All of this must run before SaveChanges, while entry
 * states still show what changed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using ProtectorNet.Db;

namespace ProtectorNet.PanelChangeTracker
{
    /// <summary>
    /// Extension methods on MainDatabaseContext, so callers invoke them as
    /// context.TrackChangesInContext() before saving.
    /// </summary>
    public static class PanelChangeTrackerHelpers
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PanelChangeTrackerHelpers));

        /// <summary>
        /// Returns false only when no change tracker is registered; otherwise it returns true,
        /// whether or not any partition was flagged.
        /// </summary>
        public static async Task<bool> TrackChangesInContextAsync(this MainDatabaseContext context)
        {
            log.Info("Attempting to track changes in database context. Async Mode");
            // throwExceptionOnNotFound is false, so a missing registration shows up here as null
            // and the method skips all tracking.
            var changeTracker = IOC.R<IPanelChangeTracker>(throwExceptionOnNotFound: false);
            if (changeTracker == null)
            {
                log.WarnFormat("Change Tracker not loaded, changes will not be processed");
                return false;
            }

            // Reads the current database state, so panels and partitions only added in this
            // unsaved context are absent until MarkAffectedPanels adds local panels.
            var partInfo = await GetPartitionInfoAsync(context);

            log.DebugFormat("Found {0} partitions to track", partInfo.Count);

            // Must run before any change checks, because those skip partitions whose PanelIds list
            // is empty.
            MarkAffectedPanels(context, partInfo);

            // The map starts with every known customer and partition set to false, which bounds
            // which pairs TrackChanges may later flag.
            var panelChanges = BuildChangeTrackerByPartitions(partInfo);


            PerformChangeTracking(context, partInfo, panelChanges);

            // Partitions are loaded untracked, so the objects handed to MarkAsChanged add no
            // entries to this context's change tracker.
            var partitions = await context.Partitions.Where(a => a.DeletedOn == null)
                .AsNoTracking().ToListAsync();

            foreach(var customer in panelChanges.Keys)
            {
                foreach(var partId in panelChanges[customer].Keys)
                {
                    // Only partitions whose flag was set to true during PerformChangeTracking are
                    // reported; all others stay false and are skipped.
                    if (panelChanges[customer][partId])
                    {
                        // Flagged ids come from partInfo, which uses the same DeletedOn == null
                        // filter as this query, so a match is expected.
                        var part = partitions.Where(a => a.Id == partId).First();
                        log.InfoFormat("Marking Partition {0} as changes pending",part.Name);
                        changeTracker.MarkAsChanged(context.Tenant, part);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same steps as TrackChangesInContextAsync using blocking queries; the only other
        /// difference is that the log line also includes the partition id.
        /// </summary>
        public static bool TrackChangesInContext(this MainDatabaseContext context)
        {
            log.Info("Attempting to track changes in database context. Sync Mode");

            var changeTracker = IOC.R<IPanelChangeTracker>(throwExceptionOnNotFound: false);
            if (changeTracker == null)
            {
                log.WarnFormat("Change Tracker not loaded, changes will not be processed");
                return false;
            }

            
            // GetPartitionInfo returns a deferred query; ToList runs it once so later passes and
            // in-place edits share one materialised list.
            var partInfo = GetPartitionInfo(context).ToList();
            
            log.DebugFormat("Found {0} partitions to track", partInfo.Count);

            MarkAffectedPanels(context, partInfo);

            var panelChanges = BuildChangeTrackerByPartitions(partInfo);


            PerformChangeTracking(context, partInfo, panelChanges);


            var partitions = context.Partitions.Where(a => a.DeletedOn == null)
                .AsNoTracking().ToList();

            foreach (var customer in panelChanges.Keys)
            {
                foreach (var partId in panelChanges[customer].Keys)
                {
                    if (panelChanges[customer][partId])
                    {
                        var part = partitions.Where(a => a.Id == partId).First();
                        log.InfoFormat("Marking Partition {0}:{1} as changes pending", part.Name, part.Id);
                        changeTracker.MarkAsChanged(context.Tenant, part);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reports a single known partition directly, with no change detection; it does nothing
        /// when no tracker is registered.
        /// </summary>
        public static void TriggerChangeTracker(this MainDatabaseContext context, Partition partition)
        {
            var changeTracker = IOC.R<IPanelChangeTracker>(throwExceptionOnNotFound: false);
            if (changeTracker == null)
            {
                return;
            }

            changeTracker.MarkAsChanged(context.Tenant, partition);
        }

        public static void TriggerChangeTracker(this MainDatabaseContext context, int partitionId)
        {
            // Unlike the other entry points, this one asks the container to throw when no tracker
            // is registered.
            var changeTracker = IOC.R<IPanelChangeTracker>(throwExceptionOnNotFound: true);

            if (changeTracker == null)
            {
                return;
            }

            // First throws if no partition has this id; deleted partitions are not filtered out
            // here.
            changeTracker.MarkAsChanged(context.Tenant, context.Partitions.Where(a => a.Id == partitionId).First());
        }

        /// <summary>
        /// Sets flags in panelChanges in two passes: first for association links added or removed
        /// between entities, then for every Added, Modified or Deleted entity entry.
        /// </summary>
        private static void PerformChangeTracking(MainDatabaseContext context, List<PartitionsInfo> partInfo, Dictionary<int, Dictionary<int, bool>> panelChanges)
        {

            // ObjectStateManager does not detect POCO changes on its own, so this refresh is
            // needed or edits made since the last detection would be missed.
            context.ChangeTracker.DetectChanges();

            var objectContext = ((IObjectContextAdapter)context).ObjectContext;
            // Keeps only relationship entries that are Added or Deleted; a deleted entry's current
            // values cannot be read, so its two end keys come from OriginalValues instead.
            // GetObjectByKey may query the database when an end is not already loaded.
            var modifiedProperties =
                objectContext.ObjectStateManager.GetObjectStateEntries(EntityState.Added | EntityState.Deleted)
                    .Where(a => a.IsRelationship)
                    .Select(e =>
                        Tuple.Create(
                            objectContext.GetObjectByKey((e.State == EntityState.Added)
                                ? (EntityKey) e.CurrentValues[0]
                                : (EntityKey) e.OriginalValues[0]),
                            objectContext.GetObjectByKey((e.State == EntityState.Added)
                                ? (EntityKey) e.CurrentValues[1]
                                : (EntityKey) e.OriginalValues[1])));

            foreach (var pair in modifiedProperties)
            {
                // Both ends of each link are checked, so a link between two panel-affecting
                // entities can flag two partitions.
                foreach (var thisEntity in new[] { pair.Item1, pair.Item2 })
                {
                    if (thisEntity is IAffectPanelChanges)
                    {
                        // The three ownership interfaces are checked in this order, and an entity
                        // implementing more than one is handled by the first match only.
                        if (thisEntity is IBelongToAPartitionIndirectly)
                        {
                            var partitionId =
                                ((IBelongToAPartitionIndirectly)thisEntity).GetPartitionId(context);

                            // A partition id of zero or less means the entity has no resolvable
                            // partition, so it cannot flag anything.
                            if (partitionId <= 0)
                                continue;

                            var partition = partInfo
                                .SelectMany(a => a.Partitions)
                                .Where(a => a.Id == partitionId)
                                .FirstOrDefault();

                            var customerId = partInfo.Where(a => a.Partitions.Any(b => b.Id == partitionId))
                                .Select(a => a.CustomerId).FirstOrDefault();

                            // FirstOrDefault yields 0 when no customer owns the partition, so 0
                            // acts as not found here. Partitions with no panels are skipped
                            // because no panel would need updating.
                            if (customerId == 0 || partition == null || partition.PanelIds.Count <= 0)
                            {
                                continue;
                            }

                            // Passing a null entry makes TrackChanges set the flag
                            // unconditionally, because a link being added or removed counts as a
                            // change on its own.
                            TrackChanges(panelChanges, null, partitionId, customerId, (IBelongToAPartitionIndirectly)thisEntity);





                        }
                        else if (thisEntity is IBelongToAPartition)
                        {
                            var partEntity = (thisEntity as IBelongToAPartition);
                            var partition = partInfo
                                .SelectMany(a => a.Partitions)
                                .Where(a => a.Id == partEntity.PartitionId)
                                .FirstOrDefault();

                            var customerId = partInfo.Where(a => a.Partitions.Any(b => b.Id == partEntity.PartitionId))
                                .Select(a => a.CustomerId).FirstOrDefault();
                            if (customerId == 0 || partition == null || partition.PanelIds.Count <= 0)
                            {
                                continue;
                            }

                            TrackChanges(panelChanges, null, partEntity.PartitionId, customerId, partEntity);



                        }
                        else if (thisEntity is IBelongToManyPartitions)
                        {

                            var partEntity = (thisEntity as IBelongToManyPartitions);

                            var partIds = partEntity.GetPartitionIds(context);

                            // An entity with no partitions affects nothing; Count may enumerate
                            // the sequence returned by GetPartitionIds.
                            if (partIds.Count() == 0) continue;

                            var firstPartId = partIds.First();

                            // The customer is taken from the first partition only. Any other
                            // partition owned by a different customer is then dropped by
                            // TrackChanges, because that pair is not in the map under this
                            // customer.
                            var customerId = partInfo.Where(a => a.Partitions.Any(b => b.Id == firstPartId))
                                .Select(a => a.CustomerId).FirstOrDefault();

                            foreach (var partId in partIds)
                            {
                                var partition = partInfo
                                    .SelectMany(a => a.Partitions)
                                    .Where(a => a.Id == partId)
                                    .FirstOrDefault();
                                // Unlike the single-partition branches, there is no customerId ==
                                // 0 check; a customer that is not found is filtered out in
                                // TrackChanges instead.
                                if (partition == null || partition.PanelIds.Count <= 0)
                                {
                                    continue;
                                }

                                TrackChanges(panelChanges, null, partId, customerId, partEntity);
                            }

                        }

                    }                    
                }
            
            }


            // Entries never returns detached entities, so this covers Added, Modified and Deleted
            // entries only.
            foreach (var change in context.ChangeTracker.Entries().Where(a => a.State != EntityState.Unchanged))
            {
                // Partition entities themselves are skipped; only changes to things inside a
                // partition flag it.
                if(change.Entity is Partition)
                {
                    continue;
                }

                if (change.Entity is IAffectPanelChanges)
                {
                    if (change.Entity is IBelongToAPartitionIndirectly)
                    {
                        var partitionId =
                            ((IBelongToAPartitionIndirectly)change.Entity).GetPartitionId(context);

                        if (partitionId <= 0)
                            continue;

                        var partition = partInfo
                            .SelectMany(a => a.Partitions)
                            .Where(a => a.Id == partitionId)
                            .FirstOrDefault();

                        var customerId = partInfo.Where(a => a.Partitions.Any(b => b.Id == partitionId))
                            .Select(a => a.CustomerId).FirstOrDefault();

                        if (customerId == 0 || partition == null || partition.PanelIds.Count <= 0)
                        {
                            continue;
                        }

                        // Passing the entry lets TrackChanges compare the entity state and changed
                        // properties against the entity's AffectsChanges flags.
                        TrackChanges(panelChanges, change, partitionId, customerId, (IBelongToAPartitionIndirectly)change.Entity);





                    }
                    else if (change.Entity is IBelongToAPartition)
                    {
                        var partEntity = (change.Entity as IBelongToAPartition);
                        var partition = partInfo
                            .SelectMany(a => a.Partitions)
                            .Where(a => a.Id == partEntity.PartitionId)
                            .FirstOrDefault();

                        var customerId = partInfo.Where(a => a.Partitions.Any(b => b.Id == partEntity.PartitionId))
                            .Select(a => a.CustomerId).FirstOrDefault();

                        if (customerId == 0 || partition == null || partition.PanelIds.Count <= 0)
                        {
                            continue;
                        }

                        TrackChanges(panelChanges, change, partEntity.PartitionId, customerId, partEntity);



                    }
                    else if (change.Entity is IBelongToManyPartitions)
                    {

                        var partEntity = (change.Entity as IBelongToManyPartitions);

                        var partIds = partEntity.GetPartitionIds(context);

                        if (partIds.Count() == 0) continue;

                        var firstPartId = partIds.First();

                        // As in the relationship pass, the customer comes from the first partition
                        // id only.
                        var customerId = partInfo.Where(a => a.Partitions.Any(b => b.Id == firstPartId))
                            .Select(a => a.CustomerId).FirstOrDefault();

                        foreach (var partId in partIds)
                        {
                            var partition = partInfo
                                .SelectMany(a => a.Partitions)
                                .Where(a => a.Id == partId)
                                .FirstOrDefault();
                            if (partition == null || partition.PanelIds.Count <= 0)
                            {
                                continue;
                            }

                            TrackChanges(panelChanges, change, partId, customerId, partEntity);  
                        }




                    }



                }
               
            }
            

        }

        /// <summary>
        /// Build a Dictionary by Customer, of Partition, that a change occured in.
        /// </summary>
        private static Dictionary<int, Dictionary<int, bool>> BuildChangeTrackerByPartitions(IEnumerable<PartitionsInfo> partInfo)
        {
            // Keys are customer ids; each inner map goes from partition id to whether that
            // partition changed.
            var panelChanges = new Dictionary<int, Dictionary<int, bool>>();
            foreach (var part in partInfo)
            {
                // Customers without partitions still get an empty inner map, so TrackChanges
                // rejects them through its partition-key check.
                if (!panelChanges.Keys.Contains(part.CustomerId))
                {
                    panelChanges[part.CustomerId] = new Dictionary<int, bool>();
                }

                foreach (var p in part.Partitions.Select(a => a.Id))
                {
                    // Duplicate partition ids under one customer keep a single false entry.
                    if (!panelChanges[part.CustomerId].Keys.Contains(p))
                    {
                        panelChanges[part.CustomerId][p] = false;
                    }
                }
            }
            return panelChanges;
        }

        /// <summary>
        /// Projects to plain PartitionsInfo objects: non-deleted partitions, and for each one the
        /// ids of non-deleted panels on its non-deleted sites.
        /// </summary>
        private static async Task<List<PartitionsInfo>> GetPartitionInfoAsync(MainDatabaseContext context)
        {
            return await context.Customers.AsNoTracking().Select(a => new PartitionsInfo()
            {
                CustomerId = a.Id,
                Partitions = a.Partitions.Where(b => b.DeletedOn == null).Select(b => new PartitionsInfo.PartitionInfo()
                {
                    Id = b.Id,
                    PanelIds = b.Sites.Where(c => c.DeletedOn == null).SelectMany(c => c.Panels).Where(c => c.DeletedOn == null).Select(c => c.Id).ToList()
                }).ToList()
            }).ToListAsync();
        }
        /// <summary>
        /// Same projection as GetPartitionInfoAsync but returned unexecuted; the caller
        /// materialises it.
        /// </summary>
        private static IQueryable<PartitionsInfo> GetPartitionInfo(MainDatabaseContext context)
        {
            return context.Customers.AsNoTracking().Select(a => new PartitionsInfo()
            {
                CustomerId = a.Id,
                Partitions = a.Partitions.Where(b => b.DeletedOn == null).Select(b => new PartitionsInfo.PartitionInfo()
                {
                    Id = b.Id,
                    PanelIds = b.Sites.Where(c => c.DeletedOn == null).SelectMany(c => c.Panels).Where(c => c.DeletedOn == null).Select(c => c.Id).ToList()
                }).ToList()
            });
        }
        /// <summary>
        /// This table contains the panel Ids associated with hardware panels that were changed directly
        /// If a change to a direct hardware panel was performed that was not included in the change tracker, this code will add it to the collection
        /// That will mark it as changed 
        /// </summary>
        private static T MarkAffectedPanels<T>(MainDatabaseContext context, T partInfo) where T : IEnumerable<PartitionsInfo>
        {
            // Local holds the panels already loaded into or added to this context, which is where
            // panels with unsaved changes appear.
            foreach (var localPanel in context.Panels.Local)
            {
                // Only panels missing from every partition's list are added, so panels the query
                // already found are never listed twice.
                if (!partInfo.Where(a => a.Partitions.Where(b => b.PanelIds.Contains(localPanel.Id)).Any()).Any())
                {
                    foreach (var part in partInfo)
                    {
                        // Both the foreign key and the navigation property are checked, because a
                        // newly added panel may have only one of them set.
                        if (part.CustomerId == localPanel.CustomerId || (localPanel.Customer != null && localPanel.Customer.Id == part.CustomerId))
                        {
                            foreach (var info in part.Partitions)
                            {
                                if (info.Id == localPanel.PartitionId || (localPanel.Partition != null && localPanel.Partition.Id == info.Id))
                                {
                                    // Example: a new panel added to a partition that had no panels
                                    // makes its PanelIds count go from 0 to 1, so later changes in
                                    // that partition are no longer skipped.
                                    info.PanelIds.Add(localPanel.Id);
                                    // Stops at the first matching partition for this customer; the
                                    // outer loop still checks the remaining customers.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return partInfo;
        }

        /// <summary>
        /// Sets panelChanges[customer][partitionId] to true when the change counts; it never sets a
        /// flag back to false, so once one change flags a partition, later ones have no effect on
        /// it.
        /// </summary>
        private static void TrackChanges<T>(Dictionary<int, Dictionary<int, bool>> panelChanges, DbEntityEntry change, int partitionId, int customer, T partEntity)
        {
            // Unknown customer or partition pairs are ignored, including customer 0 coming from a
            // failed lookup.
            if (!panelChanges.Keys.Contains(customer) ||
                !panelChanges[customer].Keys.Contains(partitionId))
            {
                return;
            }

            // Callers only pass entities already checked to implement IAffectPanelChanges, so this
            // cast yields a value.
            IAffectPanelChanges affectsChanges = partEntity as IAffectPanelChanges;

            // A null entry comes from the relationship pass, where any link added or removed
            // counts.
            if (change == null)
            {
                panelChanges[customer][partitionId] = true;
                return;
            }


            // AffectsChanges is a bit-flag set; an Add or Delete counts only if the entity opts in
            // to that flag.
            if ((change.State == EntityState.Deleted && ((affectsChanges.AffectsChanges & PanelChangeAffectsMethod.Delete) == PanelChangeAffectsMethod.Delete))
                || (change.State == EntityState.Added && ((affectsChanges.AffectsChanges & PanelChangeAffectsMethod.Add) == PanelChangeAffectsMethod.Add)))
            {
                log.InfoFormat("Setting changed value to true for customer {0} and partition {1} due to object type {2} being added or deleted", customer, partitionId, partEntity.GetType());
                panelChanges[customer][partitionId] = true;
                return;
            }

            // Modified entries count only if the entity opts in to Modify, and then only when some
            // non-ignored property actually changed value.
            if (change.State == EntityState.Modified && ((affectsChanges.AffectsChanges & PanelChangeAffectsMethod.Modify) == PanelChangeAffectsMethod.Modify))
            {
                foreach (var prop in change.OriginalValues.PropertyNames)
                {
                    // Only public properties on the runtime type without
                    // IgnorePanelChangeAttribute are compared, checked with inherit true; other
                    // names, including ignored ones, fall to the else branch and are only logged.
                    if (partEntity.GetType().GetProperties().Where(a => a.Name == prop && !a.GetCustomAttributes(typeof(IgnorePanelChangeAttribute), inherit: true).Any()).Any())
                    {
                        var current = change.CurrentValues[prop];
                        var original = change.OriginalValues[prop];

                        // Property values still null on both sides mean no change.
                        if (current == null && original == null)
                            continue;

                        // Going from a value to null counts as a change; it is handled on its own
                        // because current.Equals below cannot be called on null.
                        if (current == null && original != null)
                        {
                            log.InfoFormat("Setting changed value to true for customer {0} and partition {1} due to change on {2} to {3} of object type {4}", customer, partitionId, prop, current, partEntity.GetType());
                            panelChanges[customer][partitionId] = true;
                            return;
                        }

                        // Equals compares boxed values by value. Example: original 5 and current 5
                        // are skipped, while 5 to 6 falls through and sets the flag. Null to a
                        // value also counts, because Equals(null) is false.
                        if (current.Equals(original))
                            continue;

                        log.InfoFormat("Setting changed value to true for customer {0} and partition {1} due to change on {2} to {3} of object type {4}", customer, partitionId, prop, current, partEntity.GetType());
                        panelChanges[customer][partitionId] = true;
                        return;
                    }
                    else
                    {
                        log.InfoFormat("Ignoring change of property {2} on object type {3} for customer {0} and partition {1}", customer, partitionId, prop, partEntity.GetType());
                    }
                }
            }




        }


        /// <summary>
        /// Working snapshot of customers, their live partitions and each partition's panel ids,
        /// shared by MarkAffectedPanels, BuildChangeTrackerByPartitions and PerformChangeTracking.
        /// </summary>
        internal class PartitionsInfo
        {
            internal int CustomerId { get; set; }
            internal List<PartitionInfo> Partitions { get; set; }

            internal class PartitionInfo
            {
                internal int Id { get; set; }
                /// <summary>
                /// Kept as a mutable List so MarkAffectedPanels can append local panel ids after
                /// the query.
                /// </summary>
                internal List<int> PanelIds { get; set; }
            }
        }
        

    }

}
