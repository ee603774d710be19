using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.Linking;
using ProtectorNet.Linking.Actions;
using ProtectorNet.Linking.DocGenerator;
using ProtectorNet.Linking.Logging;
using ProtectorNet.Linking.Parsers;
using ProtectorNet.Linking.Server;
using ProtectorNet.Notifications;
using ProtectorNet.TaskManager;
using Xunit;

namespace ProtectorNet.Tests
{
    /// <summary>
    /// Registers the plan logging (the real LinkingLoggingManager over a notification manager that
    /// keeps what it is sent) once for all linking tests.
    /// </summary>
    internal static class LinkingSetup
    {
        internal static readonly CapturingNotificationManager Sent = new CapturingNotificationManager();

        static LinkingSetup()
        {
            IOC.ManualRegister<INotificationManager>(Sent);
            IOC.ManualRegister<ILinkingLoggingManager>(new LinkingLoggingManager());
        }

        internal static void Ensure() { }


        internal static IExecutableActionPlan Parse(string json, int id = 1)
        {
            return new JsonActionPlanParser().Parse(new ActionPlan { Id = id, Name = "Plan" + id, Contents = json });
        }
    }

    internal class CapturingNotificationManager : INotificationManager
    {
        public readonly ConcurrentQueue<Tuple<int, INotification>> Notifications = new ConcurrentQueue<Tuple<int, INotification>>();

        public Task SendNotifications(IPanelSession session, HardwarePanel panel, params INotification[] notifications) { return Task.FromResult(0); }

        public Task SendNotifications(ITenantConfig tenant, IExecutableActionPlan actionPlan, params INotification[] notifications)
        {
            foreach (var n in notifications) Notifications.Enqueue(Tuple.Create(actionPlan.Id, n));
            return Task.FromResult(0);
        }

        public Task SendNotifications(ITenantConfig tenant, ActionPlan actionPlan, params INotification[] notifications) { return Task.FromResult(0); }

        public Task Broadcast(IPanelSession session, INotification notification) { return Task.FromResult(0); }

        public Task LDAPConflictMessage(int customerId, int conflictCount) { return Task.FromResult(0); }

        public List<string> Messages(int planId)
        {
            return Notifications.Where(a => a.Item1 == planId && a.Item2.NotificationIdentifier == NotificationType.ActionPlanMessage)
                .Select(a => a.Item2.Message).ToList();
        }
    }

    public class LinkingTests
    {
        public LinkingTests()
        {
            LinkingSetup.Ensure();
        }

        [Fact]
        public void Parser_builds_then_fail_and_always_branches()
        {
            var plan = LinkingSetup.Parse(@"{
                ""Action"": { ""_Type"": ""If"", ""Parameters"": { ""Expression"": ""1 > 0"" },
                    ""Then"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""yes"" },
                        ""Then"": { ""_Type"": ""Timer"", ""Parameters"": { ""Delay"": 100 }, ""TimeOut"": 5 } },
                    ""Fail"": { ""_Type"": ""SetVariable"", ""Parameters"": { ""a"": ""b"" } },
                    ""Always"": { ""_Type"": ""HttpRequest"", ""Parameters"": { ""Address"": ""http://127.0.0.1/"" } } },
                ""InitVar"": { ""x"": ""5"" } }");

            var start = plan.StartingAction;
            Assert.Equal(typeof(IfAction), start.ActionType);
            Assert.Equal(typeof(LogAction), start.Then.ActionType);
            Assert.Equal(typeof(TimerAction), start.Then.Then.ActionType);
            Assert.Equal(5, start.Then.Then.UnderlyingAction.Timeout);
            Assert.Equal(typeof(SetVariableAction), start.Fail.ActionType);
            Assert.Equal(typeof(HttpRequestAction), start.Always.ActionType);
            Assert.Null(start.Then.Fail);
            Assert.Equal("5", plan.InitialVariables["x"]);
        }

        [Theory]
        [InlineData(@"{ ""Action"": { ""_Type"": ""Teleport"" } }", "Unknown Action Teleport")]
        [InlineData(@"{ ""Action"": { ""_Type"": ""Log"", ""Then"": { ""_Type"": ""Nope"" } } }", "Unknown Action Nope")]
        [InlineData(@"{ }", "No starting action defined")]
        public void Parser_refuses_unknown_actions_and_empty_plans(string json, string message)
        {
            var ex = Assert.Throws<InvalidActionPlanDefinitionException>(() => LinkingSetup.Parse(json));
            Assert.Equal(message, ex.Message);
        }

        [Theory]
        [InlineData(@"{ ""Action"": { ""_Type"": ""Log"", ""Parameters"": { ""Level"": ""Info"" } } }", "Message")]
        [InlineData(@"{ ""Action"": { ""_Type"": ""HttpRequest"", ""Parameters"": { ""Method"": ""GET"" } } }", "Address")]
        [InlineData(@"{ ""Action"": { ""_Type"": ""Email"", ""Parameters"": { ""To"": ""a@b.c"" } } }", "Subject")]
        public async Task Parsed_action_refuses_to_run_without_a_required_parameter(string json, string member)
        {
            var plan = LinkingSetup.Parse(json);
            var context = new ActionContext(null, plan, null, plan.InitialVariables);

            var ex = await Assert.ThrowsAsync<ActionValidationException>(() => plan.StartingAction.Action(context));
            Assert.Contains(ex.ValidationErrors, a => a.MemberNames.Contains(member));
        }

        [Fact]
        public async Task Scheduler_runs_a_plan_passing_variables_between_actions()
        {
            var plan = LinkingSetup.Parse(@"{
                ""Action"": { ""_Type"": ""SetVariable"", ""Parameters"": { ""count"": ""@{Session.start}"", ""door"": ""Front"" },
                    ""Then"": { ""_Type"": ""If"", ""Parameters"": { ""Expression"": ""@{Session.count} * 2 > 5"" },
                        ""Then"": { ""_Type"": ""Timer"", ""Parameters"": { ""Delay"": 100 },
                            ""Always"": { ""_Type"": ""Each"", ""Parameters"": { ""Items"": [ ""north"", ""south"" ] },
                                ""Then"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""@{Session.door} @{LastResult.Index}:@{LastResult.Item}"" } } } },
                        ""Fail"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""too small @{Session.count}"" } } },
                    ""Always"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""always"" } } },
                ""InitVar"": { ""start"": ""3"" } }", 101);
            var small = LinkingSetup.Parse(@"{
                ""Action"": { ""_Type"": ""If"", ""Parameters"": { ""Expression"": ""@{Session.start} > 5"" },
                    ""Then"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""big"" } },
                    ""Fail"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""small @{Session.start}"" } } },
                ""InitVar"": { ""start"": ""2"" } }", 102);

            var scheduler = new ActionScheduler();
            scheduler.Start();
            try
            {
                await scheduler.ScheduleAction(null, plan, new ActionContext(null, plan, null, plan.InitialVariables));
                await scheduler.ScheduleAction(null, small, new ActionContext(null, small, null, small.InitialVariables));

                var messages = await WaitForMessages(101, 3);
                Assert.Equal(new[] { "always", "Front 0:north", "Front 1:south" }, messages.OrderBy(a => a, StringComparer.OrdinalIgnoreCase).ToArray());
                Assert.Equal(new[] { "small 2" }, await WaitForMessages(102, 1));
            }
            finally
            {
                scheduler.Stop();
            }
        }

        [Fact]
        public async Task Scheduler_runs_plans_again_after_a_stop_and_a_start()
        {
            var plan = LinkingSetup.Parse(@"{ ""Action"": { ""_Type"": ""Log"", ""Parameters"": { ""Message"": ""again"" } } }", 103);

            var scheduler = new ActionScheduler();
            scheduler.Start();
            scheduler.Stop();
            scheduler.Start();
            try
            {
                await scheduler.ScheduleAction(null, plan, new ActionContext(null, plan, null, plan.InitialVariables));

                Assert.Equal(new[] { "again" }, await WaitForMessages(103, 1));
            }
            finally
            {
                scheduler.Stop();
            }
        }

        [Fact]
        public void String_variable_keeps_the_case_of_its_resolved_value()
        {
            var variable = new ProtectorNet.Linking.ActionVariables.PrimitiveActionVariable<string>("@{Session.name}");
            var context = new ActionContext(null, null, null, new Dictionary<string, object> { { "name", "Front Door" } });

            Assert.Equal("Front Door", variable.GetValue(context));
        }

        [Theory]
        [InlineData("@[1+2] and @[3+4]", "3 and 7")]
        [InlineData("@[[1,2][1]+1] items", "3 items")]
        public void String_variable_runs_each_script_of_its_text(string text, string expected)
        {
            var variable = new ProtectorNet.Linking.ActionVariables.StringActionVariable(text);

            Assert.Equal(expected, variable.GetValue(new ActionContext(null, null, null, new Dictionary<string, object>())));
        }

        [Fact]
        public void Collection_variable_reads_an_empty_list_as_no_items()
        {
            var variable = new ProtectorNet.Linking.ActionVariables.CollectionActionVariable<int>("[]");

            Assert.Empty(variable.GetValue(null));
        }

        [Fact]
        public void Trigger_window_across_midnight_refuses_a_time_outside_it()
        {
            // A zone in which it is now about noon, and a window from 13:00 to 11:00 the next day.
            var now = DateTime.UtcNow;
            var offset = TimeSpan.FromMinutes(Math.Round((TimeSpan.FromHours(12) - now.TimeOfDay).TotalMinutes));
            var zone = TimeZoneInfo.CreateCustomTimeZone("Noon", offset, "Noon", "Noon");
            var trigger = new ActionPlanTrigger { Days = (DayOfWeekMultiSelection)127,
                StartTime = now.AddHours(1), EndTime = now.AddHours(-1) };
            var manager = (LinkingManager)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(LinkingManager));
            var timeInRange = typeof(LinkingManager).GetMethod("TimeInRange", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null, new[] { typeof(TimeZoneInfo), typeof(ActionPlanTrigger) }, null);

            Assert.False((bool)timeInRange.Invoke(manager, new object[] { zone, trigger }));
        }

        private static async Task<string[]> WaitForMessages(int planId, int count)
        {
            for (int i = 0; i < 100 && LinkingSetup.Sent.Messages(planId).Count < count; i++)
            {
                await Task.Delay(50);
            }
            await Task.Delay(100);
            return LinkingSetup.Sent.Messages(planId).ToArray();
        }

        [Fact]
        public void DocGenerator_lists_an_actions_parameters_and_result()
        {
            var http = new Generator().Generate().Single(a => a.Name == "HttpRequest");

            Assert.Equal(new[] { "Address", "Method", "Headers", "Body", "ContentType", "BypassCertificateValidation", "UseCookieContainer" },
                http.Parameters.Select(a => a.Name).ToArray());
            var address = http.Parameters[0];
            Assert.True(address.Required);
            Assert.True(address.Visible);
            Assert.Equal("string", address.Type);
            Assert.Equal(new[] { "url" }, address.UIHints);
            Assert.Equal("GET", http.Parameters[1].DefaultValue);
            Assert.Equal("object", http.Parameters[2].Type);
            Assert.Equal("boolean", http.Parameters[5].Type);
            Assert.True(http.SupportsFail);
            Assert.Equal(new[] { "StatusCode", "Content" }, http.Result.Variables.Select(a => a.Name).ToArray());
        }

        /// <summary>
        /// Keeps the calls made to the task manager.
        /// </summary>
        private class TaskManagerCalls : RealProxy
        {
            public readonly List<IMethodCallMessage> Calls = new List<IMethodCallMessage>();

            public TaskManagerCalls() : base(typeof(ITaskManager)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call);
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void Start_schedules_each_tenants_stored_timer_triggers()
        {
            var tenant = new MultiTenantConfigurationItem { Id = Guid.NewGuid(), ConnectionString = "Data Source=acme" };
            var config = new MultiTenantConfiguration { ConfigurationItems = { tenant } };
            var trigger = new ActionPlanTrigger { Id = 42, TriggerType = TriggerType.Timer, ActionPlanId = 7, Days = DayOfWeekMultiSelection.Monday | DayOfWeekMultiSelection.Friday,
                StartTime = new DateTime(2024, 5, 6, 9, 30, 0), Interval = 15, TimeZone = "CET" };
            var tenants = Mock.Of<IMultiTenantConfigurationManager>(a => a.MultiTenantMode && a.LoadConfiguration() == config);
            var data = Mock.Of<ILinkingDataManager>(a => a.FindTimerTriggers(It.Is<ITenantConfig>(t => t.Tenant == tenant)) == Task.FromResult<IEnumerable<ActionPlanTrigger>>(new[] { trigger }));
            var taskManager = new TaskManagerCalls();

            Program.ScheduleTimerTriggers(tenants, data, (ITaskManager)taskManager.GetTransparentProxy());

            var call = Assert.Single(taskManager.Calls);
            Assert.Equal(new object[] { tenant.Id + "::42", trigger.Days, trigger.StartTime.Value, TimeSpan.FromMinutes(15), TaskType.Linking }, call.Args.Where((a, i) => i != 1 && i < 6).ToArray());
            Assert.Equal("CET", ((TimeZoneInfo)call.Args[1]).StandardName);
        }

        private class PanelEvent : IPanelEvent
        {
            public uint DeviceId { get; set; }
            public EventDeviceType DeviceType { get; set; }
            public uint DParam { get; set; }
            public DateTimeOffset EventDate { get; set; }
            public uint EventType { get; set; }
            public uint PanelId { get; set; }
            public ushort WParam { get; set; }
        }

        [Theory]
        [InlineData(0, "PanelNotificationStartedCold")]
        [InlineData(1, "PanelNotificationStartedWarm")]
        public void Panel_start_event_becomes_a_notification(ushort wParam, string messageKey)
        {
            var panelEvent = new PanelEvent { WParam = wParam, EventDate = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.Zero) };
            var site = new Site("North", "", "UTC") { Id = 4 };
            var panel = new HardwarePanel { Id = 9, Name = "Panel 9" };

            var n = NotificationFactory.PanelEventNotifications.CreatePanelStartNotification(panelEvent, site, panel, "Front panel");

            var resources = ProtectorNet.Resources.Notifications.ResourceManager;
            Assert.Equal(NotificationType.EventPanelStart, n.NotificationIdentifier);
            Assert.Equal(string.Format(resources.GetString(messageKey), "Front panel"), n.Message);
            Assert.Equal(string.Format(resources.GetString("PanelNotificationTitlePanelStarted"), "Front panel"), n.Title);
            Assert.Equal(panelEvent.EventDate.UtcDateTime, n.UtcTime);
            Assert.Equal("North", n.SiteName);
            Assert.Equal(4, n.SiteId);
            Assert.Equal(9, n.SourceId);
            Assert.Equal("Panel 9", n.SourceName);
            Assert.Equal("HardwarePanel", n.SourceType);
            Assert.Equal("EventPanelStart", n.PanelEvent);
        }
    }
}
