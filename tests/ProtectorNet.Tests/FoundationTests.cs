/*
 * Runs the foundation layer without a database. It compiles the EF model offline and patches Site
 * records by property name through the model binder. It runs the DataAnnotations validators
 * through Validator and checks time-zone coverage, firmware versions, enum export and defaults. It
 * round-trips multi-tenant lookups and the configuration file, and runs the IQueryable helpers for
 * sorting, paging, string filters and soft deletion over an in-memory list. Each class builds its
 * own fixtures; only the manager test touches shared state, a configuration file it deletes before
 * and after.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Db.Validators;
using Xunit;

namespace ProtectorNet.Tests
{
    public class FoundationModelTests
    {
        /// <summary>
        /// Builds MainDatabaseContext's EF model (its DbSets and OnModelCreating) for SQL Server
        /// without a server, so keys, relations and inheritance mapping are checked.
        /// </summary>
        [Fact]
        public void MainDatabaseContext_ModelBuildsForSqlServer()
        {
            // A bare DbModelBuilder is given every entity type exposed through a DbSet<T> property
            // of the context, so the model holds the same type set that DbContext would discover
            // by convention at runtime.
            var builder = new DbModelBuilder();
            foreach (var set in typeof(MainDatabaseContext).GetProperties().Where(a => a.PropertyType.IsGenericType && a.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
            {
                builder.RegisterEntityType(set.PropertyType.GetGenericArguments()[0]);
            }
            // GetUninitializedObject creates the context without running any constructor, so no
            // connection string or initializer is needed; OnModelCreating is protected, hence the
            // reflective NonPublic | Instance call, which depends on it not reading fields a
            // constructor would set.
            var context = FormatterServices.GetUninitializedObject(typeof(MainDatabaseContext));
            typeof(MainDatabaseContext).GetMethod("OnModelCreating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(context, new object[] { builder });

            // Naming the SqlClient provider and manifest token "2008" lets Build map to SQL Server
            // store types without opening a connection; invalid keys, relations or inheritance
            // mappings surface here or in Compile as exceptions.
            var model = builder.Build(new DbProviderInfo("System.Data.SqlClient", "2008"));

            Assert.NotNull(model.Compile());
        }
    }

    public class FoundationModelBinderTests
    {
        /// <summary>
        /// Shorthand for one patch entry, a property name with its raw value; Bind takes a sequence
        /// of these.
        /// </summary>
        private static PatchPropertyUpdate P(string name, object value)
        {
            return new PatchPropertyUpdate { Name = name, Value = value };
        }

        [Fact]
        public void Bind_Patch_SetsBindableProperties()
        {
            // APBTimeOut starts at 60 so the null patch is seen to clear it rather than leave an
            // untouched null.
            var site = new Site("Main", "Old", "UTC") { APBTimeOut = 60 };

            // Raw values are strings or null: "  North  " is expected trimmed, "true" converted to
            // bool, null to clear a nullable int, and "" kept as an empty string rather than
            // turned into null.
            site.Bind(new[] { P("Name", "  North  "), P("EnableAPB", "true"), P("APBTimeOut", null), P("Description", "") });

            Assert.Equal("North", site.Name);
            Assert.True(site.EnableAPB);
            Assert.Null(site.APBTimeOut);
            Assert.Equal("", site.Description);
        }

        /// <summary>
        /// Besides a name with no property at all, real Site properties that the binder treats as
        /// not bindable must also throw, so the refusal is not only about unknown names.
        /// </summary>
        [Theory]
        [InlineData("NoSuchProperty")]
        [InlineData("Priority")]
        [InlineData("CustomerId")]
        public void Bind_UnknownOrNotBindableProperty_Throws(string name)
        {
            var site = new Site("Main", null, "UTC");

            Assert.Throws<InvalidPropertySpecifiedException>(() => site.Bind(new[] { P(name, "1") }));
        }

        [Fact]
        public void Bind_CustomCheckRefuses_ThrowsWithItsResult()
        {
            var site = new Site("Main", null, "UTC");
            var refusal = new ValidationResult("Name in use", new[] { "Name" });

            // The custom check is tied to Name through an expression and gets the record, the
            // property and the raw value; it returns the prepared refusal only for "Taken".
            var ex = Assert.Throws<InvalidPropertyValidationException>(() => site.Bind(new[] { P("Name", "Taken") }, null,
                ModelBinderCustomCheck<Site>.Create(a => a.Name, (db, record, prop, value) => (string)value == "Taken" ? refusal : ValidationResult.Success)));

            // Assert.Same proves the exception carries the check's own ValidationResult instance,
            // and Name still being "Main" shows a refused patch leaves the property unchanged.
            Assert.Same(refusal, ex.ValidationResult);
            Assert.Equal("Main", site.Name);
        }
    }

    public class FoundationValidatorTests
    {
        /// <summary>
        /// Each property carries one validator, so breaking one value should give exactly one
        /// error; the cross-property attributes name their partner property as a string.
        /// </summary>
        private class Sample
        {
            /// <summary>
            /// Required = true makes a null address an error as well, which the IpMissing case
            /// relies on.
            /// </summary>
            [IPAddress(Required = true)]
            public string Ip { get; set; }

            [MacAddressValidator]
            public string Mac { get; set; }

            [MayNotContainValidator('#', '/')]
            public string Name { get; set; }

            [MustBeFutureDateValidator]
            public DateTime? Expires { get; set; }

            public string Other { get; set; }

            [NotEqualTo("Other")]
            public string NotOther { get; set; }

            public DateTime Start { get; set; }

            [DateGreaterThenValidator("Start")]
            public DateTime Stop { get; set; }

            [DateLessThenValidator("Stop")]
            public DateTime Begin { get; set; }

            public string Host { get; set; }

            [RequiredIf("Host")]
            public string Reply { get; set; }
        }

        /// <summary>
        /// Baseline that passes every attribute: Stop is one day after Start, Begin one day before
        /// Stop, Expires a day ahead, and Host is null so Reply may stay unset.
        /// </summary>
        private static Sample Valid()
        {
            return new Sample
            {
                Ip = "192.168.1.20",
                Mac = "00A0C9FF12AB",
                Name = "Front door",
                Expires = DateTime.UtcNow.AddDays(1),
                Other = "a",
                NotOther = "b",
                Start = new DateTime(2020, 1, 1),
                Stop = new DateTime(2020, 1, 2),
                Begin = new DateTime(2019, 12, 31)
            };
        }

        /// <summary>
        /// validateAllProperties must be true; with false, TryValidateObject checks only
        /// RequiredAttribute and none of these custom attributes would run.
        /// </summary>
        private static List<string> Errors(Sample sample)
        {
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(sample, new ValidationContext(sample), results, true);
            return results.Select(a => a.ErrorMessage).ToList();
        }

        [Fact]
        public void ValidValues_Pass()
        {
            Assert.Empty(Errors(Valid()));
        }

        [Theory]
        [InlineData("Ip")]
        [InlineData("IpMissing")]
        [InlineData("Mac")]
        [InlineData("Name")]
        [InlineData("Expires")]
        [InlineData("NotOther")]
        [InlineData("Stop")]
        [InlineData("Begin")]
        [InlineData("Reply")]
        public void InvalidValue_GivesOneError(string which)
        {
            var sample = Valid();
            // Each case breaks one rule on the baseline: "300.1.1" has three parts and an
            // out-of-range part, the MAC gets dashes, Name gets a '/', NotOther is made equal to
            // Other, and setting Host leaves Reply null.
            switch (which)
            {
                case "Ip": sample.Ip = "300.1.1"; break;
                case "IpMissing": sample.Ip = null; break;
                case "Mac": sample.Mac = "00-A0-C9-FF-12-AB"; break;
                case "Name": sample.Name = "Front/back"; break;
                case "Expires": sample.Expires = DateTime.UtcNow.AddMinutes(-1); break;
                case "NotOther": sample.NotOther = "a"; break;
                // Stop equal to Start fails the strict greater-than, while Begin, a day before
                // Start, still stays below Stop, so no second error appears.
                case "Stop": sample.Stop = sample.Start; break;
                // Begin one day after Stop fails DateLessThen; Stop remains after Start, so only
                // one rule breaks.
                case "Begin": sample.Begin = sample.Stop.AddDays(1); break;
                case "Reply": sample.Host = "mail.example.com"; break;
            }

            var errors = Errors(sample);

            // Single also guards against a change to one property tripping a second attribute that
            // depends on it.
            Assert.Single(errors);
            Assert.False(string.IsNullOrEmpty(errors[0]));
        }

        [Fact]
        public void MayNotContain_NamesMemberAndCharacters()
        {
            var sample = Valid();
            sample.Name = "a#b";

            // The exact text is asserted: member name, then the forbidden characters joined by ",
            // ", so a change to the message format breaks this test.
            Assert.Equal("Name must not contain any of the Characters #, /", Errors(sample).Single());
        }

        /// <summary>
        /// The message is given only through a resource type and resource name, with no
        /// ErrorMessage, to check that the attribute resolves it from resources.
        /// </summary>
        private class ResourceMessageSample
        {
            public DateTime Start { get; set; }

            [DateGreaterThenValidator("Start", ErrorMessageResourceType = typeof(ProtectorNet.Resources.ModelFieldDescriptions), ErrorMessageResourceName = "OneTimeRunTimeZone_StopTime_Label")]
            public DateTime Stop { get; set; }
        }

        [Fact]
        public void DateGreaterThen_ResourceOrResourceTypeOnly_GivesAnError()
        {
            var sample = new ResourceMessageSample { Start = new DateTime(2020, 1, 1), Stop = new DateTime(2020, 1, 1) };
            // DoorOneTimeRunTimeZone is validated through its own StopTime attribute, with
            // StopTime a day before StartTime.
            var zone = new DoorOneTimeRunTimeZone { StartTime = new DateTime(2020, 1, 2), StopTime = new DateTime(2020, 1, 1) };
            var results = new List<ValidationResult>();

            // Both calls append to the same list, so Count 2 means each added exactly one result;
            // if resolving the resource message threw, the test would fail instead.
            Assert.False(Validator.TryValidateProperty(sample.Stop, new ValidationContext(sample) { MemberName = "Stop" }, results));
            Assert.False(Validator.TryValidateProperty(zone.StopTime, new ValidationContext(zone) { MemberName = "StopTime" }, results));
            Assert.Equal(2, results.Count);
        }

        /// <summary>
        /// Rows: enabled with no timeout fails, enabled with 60 passes, disabled with no timeout
        /// passes.
        /// </summary>
        [Theory]
        [InlineData(true, null, false)]
        [InlineData(true, 60, true)]
        [InlineData(false, null, true)]
        public void RequiredIf_OnSite_RequiresTimeOutOnlyWhenEnabled(bool enabled, int? timeOut, bool valid)
        {
            var site = new Site("Main", null, "UTC") { EnableAPBTimeOut = enabled, APBTimeOut = timeOut };
            var results = new List<ValidationResult>();

            // Only APBTimeOut's attributes run, with the site as the context's instance so
            // RequiredIf can read EnableAPBTimeOut.
            bool ok = Validator.TryValidateProperty(site.APBTimeOut, new ValidationContext(site) { MemberName = "APBTimeOut" }, results);

            Assert.Equal(valid, ok);
        }
    }

    public class FoundationTimeZoneTests
    {
        /// <summary>
        /// Monday is covered by 0–479 then 480–stop; minute 1439 is the last of a day (24 × 60 −
        /// 1), so stop 1339 leaves 1340–1439 uncovered and must be reported.
        /// </summary>
        [Theory]
        [InlineData(1339, false)]
        [InlineData(1439, true)]
        public void LastSpanOfADay_MustReachMinute1439(int stop, bool valid)
        {
            var doorZone = new DoorTimeZone("Office");
            doorZone.TimeSpans.AddRange(new DoorTimeSpan(DayOfWeek.Monday, 0, 479, DoorTimeZoneMode.Lockdown), new DoorTimeSpan(DayOfWeek.Monday, 480, stop, DoorTimeZoneMode.Card));
            var userZone = new UserTimeZone("Office");
            userZone.TimeSpans.AddRange(new UserTimeSpan(DayOfWeek.Monday, 0, 479, UserTimeZoneMode.NotAllowed), new UserTimeSpan(DayOfWeek.Monday, 480, stop, UserTimeZoneMode.Allowed));

            // ValidationResult.Success is null, so All(== Success) means every returned entry is
            // null; an empty sequence would also count as valid.
            Assert.Equal(valid, doorZone.Validate(new ValidationContext(doorZone)).All(a => a == ValidationResult.Success));
            Assert.Equal(valid, userZone.Validate(new ValidationContext(userZone)).All(a => a == ValidationResult.Success));
        }
    }

    public class FoundationHelperTests
    {
        [Fact]
        public void FirmwareVersion_CodeFrom2009_GivesItsDate()
        {
            // The integer overload and the byte overload at offset 0 are both checked against the
            // full version string; BitConverter.GetBytes gives the int's bytes in machine byte
            // order.
            var fromInt = new FirmwareVersion();
            fromInt.SetValue(0x09122440);
            var fromBytes = new FirmwareVersion();
            fromBytes.SetValue(BitConverter.GetBytes(0x05031240), 0);

            Assert.Equal("4.20091224.0.0", fromInt.ToString());
            Assert.Equal("4.20050312.0.0", fromBytes.ToString());
        }

        [Fact]
        public void EnumToJsConverter_ByteEnum_GivesItsValues()
        {
            // Results is keyed by the enum's name, and the byte-backed values must come out as the
            // ints 0 to 5 in order.
            var converter = new ProtectorNet.EnumHelpers.EnumToJsConverter(typeof(OverrideCode));

            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, converter.Results["OverrideCode"].Select(a => a.Value));
        }
    }

    public class FoundationDefaultsTests
    {
        [Fact]
        public void SetToDefaults_RestoresDefaultValueAttributes()
        {
            // Every property except Name, which comes from the constructor, is moved away from its
            // default.
            var site = new Site("Main", null, "UTC");
            site.Priority = 7;
            site.EnableAPBTimeOut = true;
            site.APBTimeOut = 90;
            site.CardFormat26Bit = (CardFormat26Bit)99;

            // SetToDefaults must reset properties that carry a DefaultValueAttribute and leave the
            // others alone, which the check on Name shows.
            DefaultsModelManager.SetToDefaults(site);

            Assert.Equal(0, site.Priority);
            Assert.False(site.EnableAPBTimeOut);
            Assert.Null(site.APBTimeOut);
            Assert.Equal(CardFormat26Bit.HIDStandard, site.CardFormat26Bit);
            Assert.Equal("Main", site.Name);
        }
    }

    public class FoundationMultiTenantTests
    {
        /// <summary>
        /// Two tenants, the second with two endpoints, are returned through out parameters so the
        /// tests can check reference identity of lookup results.
        /// </summary>
        private static MultiTenantConfiguration Config(out MultiTenantConfigurationItem first, out MultiTenantConfigurationItem second)
        {
            first = new MultiTenantConfigurationItem { Id = Guid.NewGuid(), Name = "One", EndPoints = { "alpha" }, PanelMACs = { "00A0C9FF12AB" } };
            second = new MultiTenantConfigurationItem { Id = Guid.NewGuid(), Name = "Two", EndPoints = { "beta", "gamma" }, PanelMACs = { "00A0C9FF0001" } };
            var config = new MultiTenantConfiguration();
            config.ConfigurationItems.Add(first);
            config.ConfigurationItems.Add(second);
            return config;
        }

        [Fact]
        public void Lookups_FindTheTenantByIdEndpointAndMac()
        {
            MultiTenantConfigurationItem first, second;
            var config = Config(out first, out second);

            Assert.Same(second, config.GetTenantConfig(second.Id));
            // Endpoint and MAC lookups ignore case: "GAMMA" finds "gamma" and the lower-case MAC
            // finds the upper-case one.
            Assert.Same(second, config.GetTenantConfigByEndpoint("GAMMA"));
            Assert.Same(first, config.GetTenantConfigByMAC("00a0c9ff12ab"));
        }

        [Fact]
        public void Lookups_UnknownValues_GiveNull()
        {
            MultiTenantConfigurationItem first, second;
            var config = Config(out first, out second);

            Assert.Null(config.GetTenantConfig(Guid.NewGuid()));
            Assert.Null(config.GetTenantConfigByEndpoint("delta"));
            Assert.Null(config.GetTenantConfigByMAC("FFFFFFFFFFFF"));
        }

        [Fact]
        public void Item_GivesTenantConfigAndInstanceName()
        {
            // InstanceName is the part of Data Source after the backslash, "SQLEXPRESS" here; a
            // Data Source without a backslash gives "".
            var item = new MultiTenantConfigurationItem { Id = Guid.NewGuid(), ConnectionString = @"Data Source=.\SQLEXPRESS;Initial Catalog=Vax;Integrated Security=True" };

            var tenant = item.AsTenantConfig();

            Assert.Equal(item.ConnectionString, tenant.ConnectionName);
            Assert.Equal(item.Id.ToString(), tenant.TenantId);
            Assert.Equal("SQLEXPRESS", item.InstanceName);
            Assert.Equal("", new MultiTenantConfigurationItem { ConnectionString = "Data Source=db1;Initial Catalog=Vax" }.InstanceName);
        }

        [Fact]
        public void Manager_SavesAndLoadsAndModeFollowsTenants()
        {
            var manager = new MultiTenantConfigurationManager();
            // Deleting first keeps a file from an earlier run from making MultiTenantMode true;
            // the file at FullPath is shared machine state, so other tests using the manager must
            // not run alongside this one.
            manager.DeleteConfig();
            try
            {
                Assert.False(manager.MultiTenantMode);
                // With no file, LoadConfiguration returns an empty configuration rather than null.
                Assert.Empty(manager.LoadConfiguration().ConfigurationItems);

                MultiTenantConfigurationItem first, second;
                var config = Config(out first, out second);
                config.DealerName = "Dealer";
                manager.SaveConfiguration(config);

                var loaded = manager.LoadConfiguration();
                // MultiTenantMode turns true once a configuration with tenants has been saved to
                // the file.
                Assert.True(manager.MultiTenantMode);
                Assert.Equal("Dealer", loaded.DealerName);
                Assert.Equal(new[] { "beta", "gamma" }, loaded.GetTenantConfig(second.Id).EndPoints);
                Assert.Equal("One", loaded.GetTenantConfigByMAC("00A0C9FF12AB").Name);
            }
            finally
            {
                manager.DeleteConfig();
            }
            // The file being gone after the finally proves DeleteConfig removes it.
            Assert.False(File.Exists(manager.FullPath));
        }
    }

    public class FoundationQueryHelperTests
    {
        /// <summary>
        /// Deleted is derived from DeletedOn; row 3 starts soft-deleted, and the other helpers are
        /// expected to keep it.
        /// </summary>
        private class Row : ISoftDeletable
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int Group { get; set; }
            public DateTime? DeletedOn { get; set; }
            public bool Deleted { get { return DeletedOn != null; } }
        }

        private static IQueryable<Row> Rows()
        {
            return new List<Row>
            {
                new Row { Id = 1, Name = "delta", Group = 2 },
                new Row { Id = 2, Name = "alpha", Group = 1 },
                new Row { Id = 3, Name = "echo", Group = 2, DeletedOn = DateTime.UtcNow },
                new Row { Id = 4, Name = "bravo", Group = 1 },
                new Row { Id = 5, Name = "charlie", Group = 2 },
            }.AsQueryable();
        }

        [Fact]
        public void HandlePagination_OrdersThenTakesThePage()
        {
            // By name the rows run alpha, bravo, charlie, delta, echo; page 2 of size 2 skips two
            // and takes charlie and delta, so page numbers start at 1.
            var page = Rows().HandlePagination(2, 2, new[] { new OrderByDefinition(OrderByDirection.Asc, "Name") }).Select(a => a.Name);

            Assert.Equal(new[] { "charlie", "delta" }, page);
        }

        [Fact]
        public void HandleOrderBy_FirstSortsThenLaterBreakTies()
        {
            var rows = Rows().HandleOrderBy(new[]
            {
                new OrderByDefinition(OrderByDirection.Desc, "Group"),
                new OrderByDefinition(OrderByDirection.Asc, "Name")
            }).Select(a => a.Id);

            // Group descending puts group 2 first, with names charlie (5), delta (1), echo (3),
            // then group 1 with alpha (2), bravo (4); the soft-deleted row 3 is not filtered out
            // here.
            Assert.Equal(new[] { 5, 1, 3, 2, 4 }, rows);
        }

        [Fact]
        public void OrderedQueryable_UnknownProperty_Throws()
        {
            Assert.Throws<ArgumentException>(() => Rows().OrderBy("Missing"));
        }

        [Fact]
        public void ApplyPagination_LastOrderingWins()
        {
            // Page 1 of 3 rows; by Name the first three are alpha (2), bravo (4), charlie (5), the
            // asserted ids.
            var page = Rows().ApplyPagination(1, 3, "Group", "Name").Select(a => a.Id);

            Assert.Equal(new[] { 2, 4, 5 }, page);
        }

        [Theory]
        [InlineData(null, 5)]
        [InlineData("", 5)]
        [InlineData("Group == 1", 2)]
        [InlineData("Name.StartsWith(\"d\") || Id > 4", 2)]
        public void OptionalFilter_AppliesTheStringFilter(string filter, int count)
        {
            // Null or empty filters keep all 5 rows; "Group == 1" keeps ids 2 and 4; the
            // StartsWith-or-Id expression matches delta (1) and id 5, giving 2.
            Assert.Equal(count, Rows().OptionalFilter(filter).Count());
        }

        [Fact]
        public void FilterSoftDeleted_AndDoSoftDelete()
        {
            var rows = Rows().ToList();

            // Row 1 is soft-deleted here and row 3 already has DeletedOn, so FilterSoftDeleted
            // leaves 2, 4 and 5.
            rows[0].DoSoftDelete();

            Assert.Equal(new[] { 2, 4, 5 }, rows.AsQueryable().FilterSoftDeleted().Select(a => a.Id));
        }
    }
}
