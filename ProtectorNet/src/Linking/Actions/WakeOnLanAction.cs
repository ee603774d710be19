/*
 * Sends a Wake-on-LAN magic packet over UDP. The MAC address text is parsed into 6 bytes, and the
 * packet is built as 6 bytes of 0xFF followed by 16 copies of the MAC. The packet goes to the
 * configured broadcast address and port, or to a local interface address if the broadcast address
 * value is null. Sending goes through a factory-created IWakeOnLanSender, so the transport can be
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ProtectorNet.CommServer;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Linking.Server;
using ProtectorNet.Linking.Triggers;
using ProtectorNet.Notifications;
using ProtectorNet.Db;
using ProtectorNet.Resources;
using System.Net.Sockets;

namespace ProtectorNet.Linking.Actions
{
    [ActionCategory("Category_Network", false)]
    [ActionDescription("WakeOnLan_Name", "WakeOnLan_Description", false)]
    public class WakeOnLanAction : ActionBase, IAction
    {
        /// <summary>
        /// The factory is chosen once in the constructor and asked for a new sender on every
        /// execution.
        /// </summary>
        private IWakeOnLanSenderFactory senderFactory;

        public override bool SupportsFail
        {
            get { return false; }
        }

        public override ActionExpense Expense
        {
            get { return ActionExpense.Low; }
        }

        public override bool SupportsTimeout
        {
            get { return false; }
        }

        [UIHints("ip")]
        [SupportsBinding]
        [ActionDescription("WakeOnLan_BroadcastAddress_Name", "WakeOnLan_BroadcastAddress_Description", false)]
        [ActionPlaceHolder("WakeOnLan_BroadcastAddress_PlaceHolder", false)]
        [ParameterPriority(2, false)]
        public StringActionVariable BroadcastAddress { get; set; }

        [Required]
        [ParameterPriority(3, false)]
        [SupportsBinding]
        [DefaultValue(9)]
        [ActionDescription("WakeOnLan_Port_Name", "WakeOnLan_Port_Description", false)]
        public PrimitiveActionVariable<int> BroadcastPort { get; set; }

        [Required]
        [UIHints("mac")]
        [SupportsBinding]
        [ParameterPriority(1)]
        [ActionDescription("WakeOnLan_MacAddress_Name", "WakeOnLan_MacAddress_Description", false)]
        [ActionPlaceHolder("WakeOnLan_MacAddress_PlaceHolder", false)]
        public StringActionVariable MacAddress { get; private set;}

        /// <summary>
        /// Defaults are assigned before ParseParameters, so parsed values are not overwritten by
        /// them. MacAddress defaults to null, so leaving it out makes execution fail with an error
        /// result.
        /// </summary>
        public WakeOnLanAction(Dictionary<string, object> parameters,IWakeOnLanSenderFactory senderFactory=null)
        {
            BroadcastPort = new PrimitiveActionVariable<int>(9);
            BroadcastAddress = new StringActionVariable("192.168.2.255");
            MacAddress = new StringActionVariable(null);

            ParseParameters(parameters);

            // When no factory is passed in, the built-in UDP sender is used.
            this.senderFactory = senderFactory??new DefaultWakeOnLanSenderFactory();
        }

        public class DefaultWakeOnLanSenderFactory : IWakeOnLanSenderFactory
        {
            public class WakeOnLanSender : IWakeOnLanSender
            {
                public async Task SendAsync(Byte[] data,string ip,int port)
                {
                    // Connect only sets the default destination for the datagram. SendAsync then
                    // sends the whole byte array as a single datagram.
                    UdpClient client = new UdpClient();
                    client.Connect(ip, port);
                    await client.SendAsync(data, data.Length);
                }
            }

            public IWakeOnLanSender Create()
            {
                return new WakeOnLanSender();
            }
        }

        public interface IWakeOnLanSenderFactory
        {
            IWakeOnLanSender Create();
        }

        public interface IWakeOnLanSender
        {
            Task SendAsync(Byte[] data, string ip, int port);
        }

        /// <summary>
        /// Picks the first non-loopback interface that is up and has at least one unicast address,
        /// and returns the first such address as text. It writes each qualifying interface's
        /// description to the console along the way. It returns null if no interface qualifies.
        /// </summary>
        private String GetUnicastAddress()
        {
            NetworkInterface[] networks = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface card in networks)
            {

                if (card.NetworkInterfaceType != NetworkInterfaceType.Loopback && card.OperationalStatus == OperationalStatus.Up)
                {
                    System.Console.WriteLine(card.Description);

                    foreach (UnicastIPAddressInformation ip in card.GetIPProperties().UnicastAddresses)
                    {
                        return ip.Address.ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes colons and hyphens, then requires exactly 12 hex characters. For example,
        /// "01-23-45-67-89-AB" becomes "0123456789AB", which gives the bytes 0x01, 0x23, 0x45,
        /// 0x67, 0x89 and 0xAB. Any other length, or a non-hex pair such as "GG", returns null
        /// instead of throwing.
        /// </summary>
        private byte[] FormatMac(String macAddress)
        {
            if (String.IsNullOrEmpty(macAddress))
                return null;

            macAddress = macAddress.Replace(":", "").Replace("-", "");

            if (macAddress.Length != 12)
                return null;

            byte[] mac = new byte[6];

            for (int i = 0; i < 6; i++)
            {
                string oneByte = macAddress.Substring(i * 2, 2);

                try
                {
                    mac[i] = Convert.ToByte(oneByte, 16);
                }
                catch
                {
                    return null;
                }
            }

            return mac;
        }

        protected override Func<IActionContext, Task<ActionResult>> BuildExecutionFunction()
        {
            // The magic packet is 6 marker bytes plus 16 copies of the 6-byte MAC, which is 102
            // bytes in total.
            int totalPacketSize = 6 + 16 * 6;
            return

                async context =>
                      {
                          ValidateParameters(context, true);

                          var mac = FormatMac(MacAddress.GetValue(context));

                          // The length test repeats the check made by FormatMac. The error message
                          // includes the raw MAC text as it was bound in the context.
                          if (mac == null || mac.Length!=6)
                          {
                              return
                                  ActionResult.Error(
                                      new Exception(
                                          string.Format(
                                              "Invalid Mac Address {0} Specified",
                                              MacAddress.GetValue(context))));
                          }
                          
                          Byte[] bytes = new Byte[totalPacketSize];

                          for (int i = 0; i < 6; i++)
                          {
                              bytes[i] = 0xFF;
                          }

                          int pos = 6;

                          // Copy i starts at offset 6 + i*6. The last byte written is index 15*6 +
                          // 5 + 6 = 101, the final slot of the 102-byte buffer.
                          for (int i = 0; i < 16; i++)
                          {
                              for (int j = 0; j < 6; j++)
                              {
                                  bytes[i * 6 + j + pos] = mac[j];
                              }
                          }

                          IWakeOnLanSender wolSender = senderFactory.Create();

                          // The fallback to a local unicast address happens only when the value is
                          // null. An empty string is passed through unchanged.
                          var ip = BroadcastAddress.GetValue(context)==null?GetUnicastAddress():BroadcastAddress.GetValue(context);

                          // Exceptions from sending are not caught here and propagate out of the
                          // execution function. Success is returned once the send completes.
                          await wolSender.SendAsync(bytes,ip, BroadcastPort.GetValue(context));

                          return ActionResult.Success();
                      };
        }
    }
}
