/*
 * Turns notifications into HTML emails and delivers them from a background queue. Each
 * TrySendNotification call gets the tenant's email settings through a per-tenant cache, asks the
 * data manager for recipients per notification type, and has Send build one message per
 * notification and put it on a shared blocking queue. A single long-running task started by Init
 * takes messages off that queue in order and sends each one with a client made from the
 * configuration it was queued with. Callers never wait for delivery, send failures are only
 * logged, and Dispose cancels the consuming task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using ProtectorNet.Data.Helpers;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using log4net;

namespace ProtectorNet.CommServer
{
    public class LocalEmailNotifier : IEmailNotifier, IDisposable
    {
        /// <summary>
        /// Checked once per call before anything is enqueued, so a single call that produces
        /// several messages can push the queue count past 300.
        /// </summary>
        private const int MaxInQueue = 300;
        /// <summary>
        /// Seconds a cached configuration stays valid: an entry stored at time T is served until T
        /// plus 300 seconds, which is five minutes.
        /// </summary>
        private const int CacheEmailSettingsFor = 300;
        /// <summary>
        /// Producer side is Send and the only consumer is the task started in Init, so messages go
        /// out one at a time in the order they were added.
        /// </summary>
        private readonly BlockingCollection<MailMessageWrapper> mailQueue = new BlockingCollection<MailMessageWrapper>();
        /// <summary>
        /// Field initializers run before either constructor body, so this initializer runs in both
        /// constructors and the second one then replaces the value with its argument.
        /// </summary>
        private IPanelDataManager dataManager = IOC.R<IPanelDataManager>(true);
        /// <summary>
        /// Keyed by tenant id only, so each tenant holds at most one entry, tagged with the
        /// customer id it was loaded for.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, EmailConfigurationWrapper> emailSettings = new ConcurrentDictionary<Guid, EmailConfigurationWrapper>();
        private static readonly ILog log = LogManager.GetLogger(typeof(IEmailNotifier));
        /// <summary>
        /// Cancelled by Dispose to end the consuming loop in Init.
        /// </summary>
        private readonly CancellationTokenSource cancelTokens = new CancellationTokenSource();

        public LocalEmailNotifier()
        {
            // Starts the consumer immediately, so messages can be queued as soon as construction
            // returns.
            Init();
        }

        public LocalEmailNotifier(IPanelDataManager dataManager)
        {
            this.dataManager = dataManager;
            Init();
        }

        private void Init()
        {
            // LongRunning gives the loop its own thread rather than a pool thread, because it
            // blocks for the life of the object.
            Task.Factory.StartNew(() =>
            {
                // Blocks until a message arrives; cancelling the token ends the enumeration by
                // throwing, and any messages still queued are then left unsent.
                foreach (var message in mailQueue.GetConsumingEnumerable(cancelTokens.Token))
                {
                    try
                    {
                        // A new client is created and disposed for every message, using the
                        // configuration the message was queued with, so a configuration change
                        // applies only to messages queued after it.
                        using (var client = message.EmailConfig.GetClient())
                        {
                            client.Send(message.Message);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Logging inside the loop keeps one bad message from stopping the
                        // consumer; the failed message is not retried.
                        log.Error("Failure to send email message", exc);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        public async Task TrySendNotification(ITenantConfig tenant, int customerId, int partitionId, params INotification[] notifications)
        {
            // Null input is only logged and returns a completed task, so callers get no exception.
            if ((notifications == null) || (tenant == null))
            {
                log.Warn("Received Request to send notifications but tenant or notifications were null");
                return;
            }

            // Drops the whole request instead of waiting when the queue is full, so callers are
            // never blocked by a slow mail server.
            if (mailQueue.Count >= MaxInQueue)
            {
                log.WarnFormat("Unable to Send Email Notification Message queue is at maximum of {0}. Notification will be ignored", mailQueue.Count);
                return;
            }

            //For this tennant node retrieve cached Email Configuration

            var emailConfig = await GetEmailConfig(tenant, customerId);

            // A null configuration means no email server is set up for this tenant and customer,
            // and the notifications are silently skipped.
            if (emailConfig != null)
            {
                // Null entries in the params array are skipped here when collecting the
                // notification types to look up.
                var categories = notifications.Where(a => a != null).Select(a => a.NotificationIdentifier).ToList();

                if (categories.Count > 0)
                {
                    //query partition level overwrite list for each notification type
                    //Return a key value pair where the value contains an email recipient list as semi colon separated string

                    var allRecipients = await dataManager.GetRecipientsForNotificationTypes(tenant, partitionId, categories);

                    // Only types that came back with recipients are sent; a null or empty result
                    // sends nothing.
                    if (allRecipients != null && allRecipients.Count > 0)
                    {
                        await Send(emailConfig, allRecipients, notifications);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as the tenant overload, except that the session supplies both the tenant
        /// configuration and the customer id, and the door panel supplies the partition.
        /// </summary>
        public async Task TrySendNotification(IPanelSession panelSession, HardwarePanel doorPanel, params INotification[] notifications)
        {
            // All three arguments are needed further down, so any null ends the call early with a
            // warning.
            if ((notifications == null) || (doorPanel == null) || (panelSession == null))
            {
                log.Warn("Received Request to send notifications but panelSession, doorPanel or notifications were null");
                return;
            }

            if (mailQueue.Count >= MaxInQueue)
            {
                log.WarnFormat("Unable to Send Email Notification Message queue is at maximum of {0}. Notification will be ignored", mailQueue.Count);
                return;
            }

            //For this tennant node retrieve cached Email Configuration

            var emailConfig = await GetEmailConfig(panelSession, panelSession.CustomerId);

            if (emailConfig != null)
            {
                var categories = notifications.Where(a => a != null).Select(a => a.NotificationIdentifier).ToList();

                if (categories.Count > 0)
                {
                    //query partition level overwrite list for each notification type
                    //Return a key value pair where the value contains an email recipient list as semi colon separated string

                    var allRecipients = await dataManager.GetRecipientsForNotificationTypes(panelSession, doorPanel.PartitionId, categories);

                    if (allRecipients != null && allRecipients.Count > 0)
                    {
                        await Send(emailConfig, allRecipients, notifications);
                    }
                }
            }
        }

        /// <summary>
        /// Runs synchronously and only enqueues messages, so the returned task is already complete
        /// when the caller awaits it.
        /// </summary>
        private Task Send(EmailConfiguration emailConfig, Dictionary<NotificationType, List<string>> recipients, params INotification[] notifications)
        {
            // Walks the recipient map rather than the notifications, so a type with recipients but
            // no matching notification produces no mail, and a notification with no recipients is
            // skipped.
            foreach (var category in recipients.Keys)
            {
                //Find matching notifications
                var items = notifications.Where((a) => a.NotificationIdentifier == category);

                // Each matching notification becomes its own message; for example, two
                // notifications of one type with three recipients give two messages, each with
                // three Bcc addresses.
                foreach (var notification in items)
                {
                    //Send The notification to specified recipients
                    var message = new MailMessage();
                    // The MailAddress constructor throws on a badly formed reply address, and that
                    // exception leaves Send before anything for this notification is queued.
                    message.From = new MailAddress(emailConfig.ReplyAddress);
                    message.Subject = "VAX: " + notification.Message;
                    message.IsBodyHtml = true;
                    message.Body = BuildEmailBody(notification);

                    foreach (var to in recipients[category])
                    {
                        // Recipients go in Bcc so that no recipient sees the other addresses; the
                        // message has no To address.
                        message.Bcc.Add(to);
                    }

                    // The configuration travels with the message, so the consumer never has to
                    // reload settings.
                    mailQueue.Add(new MailMessageWrapper(emailConfig, message));
                }
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Returns a cached configuration only when it has not expired and was loaded for the same
        /// customer; otherwise it drops the entry and loads again from the data manager.
        /// </summary>
        private async Task<EmailConfiguration> GetEmailConfig(ITenantConfig tenant, int customerId)
        {
            //Assume no email config set.
            //When email server set we'll return it;
            EmailConfiguration value = null;

            // ContainsKey followed by the indexer is two separate operations on the concurrent
            // dictionary.
            if (emailSettings.Keys.Contains(tenant.Tenant.Id))
            {
                //We found one in the cache.  Get the item.
                var check = emailSettings[tenant.Tenant.Id];

                //Send out the cached item if it isn't expired
                if (check.Expiry >= DateTime.UtcNow && check.CustomerId == customerId)
                {
                    return check.Config;
                }

                //Cleanup any old items that are expired
                EmailConfigurationWrapper toRemove;
                emailSettings.TryRemove(tenant.Tenant.Id, out toRemove);
            }

            //otherwise perform a dataload
            value = await dataManager.GetEmailConfiguration(tenant, customerId);

            //So we know about it in the future cache what was returned from the database for this emailconfigId
            if (value != null)
            {
                // Null results are never cached, so a tenant without email settings reaches the
                // data manager on every call.
                emailSettings[tenant.Tenant.Id] = new EmailConfigurationWrapper(value, DateTime.UtcNow.AddSeconds(CacheEmailSettingsFor)) { CustomerId = customerId };
            }

            return value;
        }

        private string BuildEmailBody(INotification notification)
        {
            // Placeholders map as {0} message, {1} title, {2} type description, {3} local time,
            // {4} source type, {5} level and {6} category. The template must not contain any
            // literal brace, because string.Format would throw a FormatException on it.
            return string.Format(@"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{0}</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td style='width: 35px'>
                                    <img src='http://www.mailer-assets.example/images/logo-vertical_sm.jpg' /></td>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{2}</h1>
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 6px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='text-align: right'>{3}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>{1}</b><br />
                                        {0}
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='2'>
                                    <table width='100%;' cellspacing='0' cellpadding='2' border='0' style='font-size: 14px'>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Generated On:</td>
                                            <td>{3}</td>
                                        </tr>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Category:</td>
                                            <td>{6}</td>
                                        </tr>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Type:</td>
                                            <td>{2}</td>
                                        </tr>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Source:</td>
                                            <td>{4}</td>
                                        </tr>
                                        <tr>
                                            <td style='width: 120px; font-weight: bold; color: #091239'>Level:</td>
                                            <td>{5}</td>
                                        </tr>
                                    </table>
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>&nbsp;
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>You are receiving this notification because VAX has been configured to send email notifications for this event type.  This may be configured within the VAX software</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>", HtmlText(notification.Message),
        HtmlText(notification.Title),
        HtmlText(DescriptiveEnumHelper.GetDescriptionForEnum<NotificationType>(notification.NotificationIdentifier)),
        HtmlText(notification.LocalTime.ToString("yyyy-MM-dd hh:mm:ss tt")),
        HtmlText(notification.SourceType),
        HtmlText(notification.Level),
        HtmlText(notification.Category));
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, and HtmlEncode then escapes markup, so
        /// a message containing "&lt;b&gt;" shows as text rather than bold.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        public void Dispose()
        {
            try
            {
                // Only stops the consumer; mail already handed to a client finishes, but anything
                // still queued is not sent.
                cancelTokens.Cancel();
            }
            catch
            {
                //Throws an exception if dispose is called twice
                //no need to do anything.
            }
        }

        /// <summary>
        /// Pairs a configuration with its absolute UTC expiry and the customer it was loaded for,
        /// so GetEmailConfig can check both freshness and ownership.
        /// </summary>
        private class EmailConfigurationWrapper
        {
            public EmailConfiguration Config { get; set; }
            public DateTime Expiry { get; set; }
            public int CustomerId { get; set; }

            /// <summary>
            /// Defaults to a 60-second lifetime; the cache itself uses the two-argument constructor
            /// with the 300-second setting.
            /// </summary>
            public EmailConfigurationWrapper(EmailConfiguration config)
            {
                Config = config;
                Expiry = DateTime.UtcNow.AddSeconds(DefaultExpiryTime);
            }

            private const int DefaultExpiryTime = 60;

            public EmailConfigurationWrapper(EmailConfiguration config, DateTime expiry)
            {
                Config = config;
                Expiry = expiry;
            }
        }

        /// <summary>
        /// Keeps each queued message together with the configuration needed to build its sending
        /// client.
        /// </summary>
        private class MailMessageWrapper
        {
            public MailMessage Message { get; set; }
            public EmailConfiguration EmailConfig { get; set; }

            public MailMessageWrapper(EmailConfiguration config, MailMessage message)
            {
                EmailConfig = config;
                Message = message;
            }
        }
    }
}
