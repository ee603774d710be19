/*
 * Sends license-expiry warning emails on a schedule. A thread-pool timer fires every three hours.
 * On each tick the class loads every customer with its administrators and asks the license manager
 * for that customer's status. It keeps the customers whose expiry is at most 29 days away and that
 * have an email host configured. On every seventh day, counted from 29 days before expiry, it
 * builds an HTML warning for each active system administrator and a separate one for the dealer,
 * then sends them through the customer's own mail settings. A list of addresses emailed within the
 * last day is shared across ticks and customers, so the repeated ticks of one day do not email the
 * same address twice.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using ProtectorNet.Db;
using System.Data.Entity;
using ProtectorNet.Licensing;
using System.Threading;
using System.Collections.Generic;
using log4net;


namespace ProtectorNet.EmailLicenseNotifier
{
    /// <summary>
    /// Scheduling, filtering and de-duplication all run inside the timer callback; nothing needs to
    /// be called after construction.
    /// </summary>
    public class EmailLicenseNotifier : IEmailLicenseNotifier
    {
        /// <summary>
        /// Held in a field so the timer stays alive for as long as this instance does.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// 180 * 60 * 1000 = 10,800,000 ms, used as both the first delay and the period, so the
        /// first check runs three hours after construction rather than immediately.
        /// </summary>
        private int updateInterval = 180 * 60 * 1000; //3 hours
        /// <summary>
        /// How many days before expiry the warning window opens; it sets both the selection window
        /// in GetLicenseInfo and the day-0 anchor for the weekly schedule.
        /// </summary>
        private int warningDaysMin = 29;
        /// <summary>
        /// Spacing in days between warnings inside the window; the "every 7 days" wording in both
        /// email templates is literal text and does not follow this value.
        /// </summary>
        private int warningDaysInterval = 7;
        /// <summary>
        /// Resolved once, in the field initializer, when the instance is constructed.
        /// </summary>
        private ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);
        /// <summary>
        /// Pairs of a lower-cased address and the local time it was emailed. Because the key is the
        /// address alone, an administrator or dealer linked to several customers gets at most one
        /// email per day, for whichever customer is processed first.
        /// </summary>
        private List<KeyValuePair<string, DateTime>> notifiedRecently = new List<KeyValuePair<string, DateTime>>();

        public EmailLicenseNotifier()
        {
            updateTimer = new Timer(TimerElapsed, this, updateInterval, updateInterval);
        }

        /// <summary>
        /// Runs on a thread-pool thread every period. Stale entries must be pruned first so that
        /// the duplicate checks below only see sends from the last 24 hours.
        /// </summary>
        void TimerElapsed(object state)
        {
            //remove any from notifiedRecently over 24hrs ago
            foreach (var item in notifiedRecently.Where(a => (DateTime.Now - a.Value).TotalDays > 1).ToList())
                notifiedRecently.Remove(item);

            // Holds only customers already inside the warning window that have a usable mail host.
            var customerLicensesExpiring = GetLicenseInfo();

            // Read once per tick and shared by every email built below.
            var productName = GetProductName();

            foreach (var lic in customerLicensesExpiring)
            {
                log.DebugFormat("Determined that customer {0} should be considered for licensing notification. License will be expiring on {1}", lic.Item2.Name, lic.Item1.ExpiryDate);

                // Example: an expiry on 30 June gives a cutoff of 1 June. Both values are midnight
                // dates, so the difference below is a whole number of days, and the modulo matches
                // on day 0, 7, 14, 21 and 28, which are 29, 22, 15, 8 and 1 days before expiry.
                var cutoffDate = lic.Item1.ExpiryDate.Date.AddDays(warningDaysMin * -1);

                // Every tick on a matching day passes this test, which is about eight ticks per
                // day. The notifiedRecently checks are what limit each address to a single email.
                if ((DateTime.Now.Date - cutoffDate).TotalDays % warningDaysInterval == 0)
                {
                    log.DebugFormat("Customer {0} should be notified", lic.Item2.Name);
                    // Keeps administrators that are not deleted and are flagged as system admins.
                    // If the customer's NotifySystemAdminOfLicenseExpiry flag is off, the list is
                    // empty, so no admin is emailed and the dealer-address match below can never
                    // block the dealer.
                    var sysAdmins =
                        lic.Item2.Administrators.Where(a => !a.DeletedOn.HasValue && a.SystemAdmin && lic.Item2.NotifySystemAdminOfLicenseExpiry)
                            .Select(a => new { AdminName = a.Name, Email = a.Username })
                            .ToList();

                    foreach (var email in sysAdmins)
                    {
                        // Compared in lower case, so addresses that differ only in letter case
                        // count as the same recipient.
                        if (!notifiedRecently.Any(a => a.Key == email.Email.ToLower()))
                        {
                            // Null dealer fields are rendered as "Unavailable" inside the
                            // template.
                            var endUserComms = BuildEndUserEmail(productName, lic.Item1.ExpiryDate, email.AdminName,
                                lic.Item2.Name, lic.Item2.DealerName, lic.Item2.DealerPhoneNumber, lic.Item2.DealerEmail);
                            // Recorded before sending. Because SendEmail swallows failures, a
                            // failed send is still treated as done and is not retried until the
                            // entry is more than a day old.
                            notifiedRecently.Add(new KeyValuePair<string, DateTime>(email.Email.ToLower(), DateTime.Now));
                            SendEmail(lic.Item2, productName, email.Email, endUserComms);
                        }
                    }

                    //send a copy to the dealer saying that they need to renew the license for this customer
                    //couple of checks..
                        // Is flag on
                        // Anyone in the sys admin list has same email address as dealer
                        //have to ensure we don't notify the same dealer twice today
                    if (lic.Item2.NotifyDealerOfLicenseExpiry && !string.IsNullOrEmpty(lic.Item2.DealerEmail) && 
                        !sysAdmins.Where(a=>a.Email.ToLower() == lic.Item2.DealerEmail.ToLower()).Any()
                        && !notifiedRecently.Any(a=>a.Key == lic.Item2.DealerEmail.ToLower()))
                    {
                        // The dealer is skipped whenever a listed system admin shares its address,
                        // even when that admin was not emailed on this tick because of
                        // notifiedRecently.
                        var dealerProcessedTemplate = BuildDealerEmail(productName, lic.Item1.ExpiryDate,
                            lic.Item2.DealerName, lic.Item2.Name);
                        // Recording the dealer's address also stops a later customer of the same
                        // dealer, or an administrator with that address, from being emailed again
                        // today.
                        notifiedRecently.Add(new KeyValuePair<string, DateTime>(lic.Item2.DealerEmail.ToLower(), DateTime.Now));
                        SendEmail(lic.Item2, productName, lic.Item2.DealerEmail, dealerProcessedTemplate);
                    }
                }
                else
                {
                    // Customer is in the window but today is not one of the weekly send days.
                    log.DebugFormat("Customer {0} not being notified", lic.Item2.Name);
                }
            }
        }

        /// <summary>
        /// Builds one HTML message per recipient, using the customer's own SMTP client and reply
        /// address as the sender. Any exception is logged and not rethrown, so one bad address or
        /// server does not stop the remaining notifications on this tick.
        /// </summary>
        private void SendEmail(Customer customer, string productName, string to, string message)
        {
            try
            {
                log.DebugFormat("Attempting to send license email to {0}", to);
                var client = customer.EmailConfiguration.GetClient();

                MailMessage mailMessage = new MailMessage();
                mailMessage.From = new MailAddress(customer.EmailConfiguration.ReplyAddress);

                mailMessage.Subject = productName + " license expiry notification";
                mailMessage.IsBodyHtml = true;
                mailMessage.Body = message;

                // A single recipient per message; administrators and the dealer each get their own
                // send.
                mailMessage.To.Add(to);

                client.Send(mailMessage);
                log.DebugFormat("Sent license email successfully to {0}", to);
            }
            catch (Exception ew)
            {
                log.Error(string.Format("Failed to send license email to {0}", to), ew);
            }
        }

        /// <summary>
        /// Placeholders: {0} product name, {1:d} expiry as a short date in the current culture, {2}
        /// dealer name or "Unavailable", {3} customer name, {4} the local time the email was built,
        /// shown right-aligned. Any literal brace added to this template must be doubled, or
        /// string.Format will throw.
        /// </summary>
        private string BuildDealerEmail(string productName, DateTime expiryDate, string dealerName, string customerName)
        {
            return string.Format(@"
                <!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{0} License Expiry Warning for {3}</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{0} License Expiry Warning</h1>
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
                                <td colspan='4' style='text-align: right'>{4}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>Attention {2}, </b>
                                    </p>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <p>
                                            This is a courtesy email to let you know that a {0} license for your customer {3} is set to expire on {1:d}.  {0} is a licensed product and requires
                                                            an active license to make configuration changes to the system. Should the license expire the customer will be unable to make configuration changes to the
                                                            system including adding/removing card holders however the system will continue to function with its current configuration. 
                                            <br />
                                            <br />
                                            As a convenience we will continue to notify you every 7 days until the license expires or is renewed. Thank you for being a valued partner.
                                        </p>
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>You are receiving this notification because {0} has been configured to send email notifications.  This may be configured within the {0} software</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>",
                productName,
                expiryDate, dealerName ?? "Unavailable", customerName, DateTime.Now);

        }

        /// <summary>
        /// Uses the ProductName in the version resource of the entry assembly's file, so it is the
        /// host executable's product name and not this library's.
        /// </summary>
        private string GetProductName()
        {
            var name = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductName;

            return name;
        }

        /// <summary>
        /// Placeholders: {0} product, {1:d} expiry short date, {2} recipient name, {3} customer,
        /// {4}-{6} dealer name, phone and email (each "Unavailable" when null), {7} the local time
        /// the email was built.
        /// </summary>
        private string BuildEndUserEmail(string productName, DateTime expiryDate, string notifeeName, string customerName, 
            string dealerName, string dealerPhone, string dealerEmail)
        {
            return string.Format(@"<!DOCTYPE HTML PUBLIC '-//W3C//DTD HTML 4.01 Transitional//EN' 'http://www.w3.org/TR/html4/loose.dtd'>
                <html>
                <head>
                    <title>{0} License Expiry Warning</title>
                </head>

                <body>
                    <div>
                        <table cellspacing='0' cellpadding='2' border='0' style='width: 100%; font-family: Arial, Helvetica;'>
                            <tr>
                                <td colspan='4'>

                                    <h1 style='margin: 0 0 5px 0; padding: 0; color: #B15716; font-size: 20px'>{0} License Expiry Warning</h1>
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
                                <td colspan='4' style='text-align: right'>{7}
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='font-size: 16px;'>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <b style='color: #333; font-size: 16px;'>Attention {2}, </b>
                                    </p>
                                    <p style='font-size: 24px; margin: 0; padding: 0; color: #1670B1;'>
                                        <p>This is a courtesy email to let you know your {0} license for {3} is set to expire on {1:d}.  {0} is a licensed product and requires
                                            an active license to make configuration changes to the system. Should your license expire you will be unable to make configuration changes to your
                                            system including adding card holders however your system will continue to function with its current configuration.  <br /><br />

                                            In order to renew your {0} license please contact your dealer/installer.  <br /><br />

                                            <b style='font-size: 14px;'>Dealer: </b><span>{4}</span><br />
                                            <b style='font-size: 14px;'>Contact Phone Number: </b><span>{5}</span><br />
                                            <b style='font-size: 14px;'>Contact Email Address: </b><span>{6}</span>
                                            <br /><br />

                                            As a convenience we will continue to notify you every 7 days until the license expires or is renewed. Thank you for using the {0} access control system.
                                        </p>
                                    </p>
                                    <br />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4'>
                                    <hr style='margin: 0; padding: 0; height: 2px; background-color: #091239; border: 0 none; color: #091239;' />
                                </td>
                            </tr>
                            <tr>
                                <td colspan='4' style='color: #333; font-size: 12px;'>You are receiving this notification because {0} has been configured to send email notifications.  This may be configured within the {0} software</td>
                            </tr>
                        </table>
                    </div>
                </body>
                </html>",
productName,
expiryDate,
notifeeName,
customerName, dealerName?? "Unavailable", dealerPhone??"Unavailable", dealerEmail??"Unavailable", DateTime.Now);
        }

        /// <summary>
        /// Returns status and customer pairs for customers whose expiry falls within the warning
        /// window and whose email configuration has a non-empty host address. The window is
        /// measured here from the UTC date.
        /// </summary>
        private List<Tuple<LicenseInfo, Customer>> GetLicenseInfo()
        {
            var retVal = new List<Tuple<LicenseInfo, Customer>>();
            // Administrators are loaded eagerly because TimerElapsed reads them after this context
            // has been disposed.
            using (var c = new MainDatabaseContext())
            {
                //get each customer
                var customers = c.Customers.Include("Administrators").ToList();
                foreach (var customer in customers)
                {
                    // Queried once per customer; the ExpiryDate it returns drives both the window
                    // test here and the schedule in TimerElapsed.
                    var status = licenseManager.Status(customer);

                    // Unlike the cutoff in TimerElapsed, this keeps any time-of-day part of
                    // ExpiryDate, so the day counts below can be fractional.
                    var warningDays = status.ExpiryDate.AddDays(warningDaysMin * -1);
                    // Upper bound: at most 29 days past the window start, which means the expiry
                    // has not yet passed. Example: expiry 30 June 00:00 gives a start of 1 June,
                    // and 30 June counts as 29 days (kept) while 1 July counts as 30 days
                    // (dropped).
                    if ((DateTime.UtcNow.Date - warningDays).TotalDays <= warningDaysMin)
                    {
                        // Lower bound: the window has opened (on 1 June in the example). A
                        // customer with no email configuration or an empty host is dropped,
                        // because SendEmail could not build a client for it.
                        if ((DateTime.UtcNow.Date - warningDays).TotalDays >= 0 &&
                            customer.EmailConfiguration != null &&
                            !string.IsNullOrEmpty(customer.EmailConfiguration.HostAddress)
                            )
                            retVal.Add(new Tuple<LicenseInfo, Customer>(status, customer));
                    }
                }
                
                // Returning from inside the using block still disposes the context; the entities
                // in the list are used after that point.
                return retVal;
            }
        }

        /// <summary>
        /// Shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(EmailLicenseNotifier));
    }
}
