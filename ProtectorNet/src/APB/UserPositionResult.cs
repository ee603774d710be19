/*
 * Holds a user's id, area number and cards as site code and card number pairs; Cards starts null.
 */
using System.Collections.Generic;

namespace ProtectorNet.APB
{
    public class UserPositionResult
    {
        public int UserId { get; set; }
        public List<CardInfo> Cards { get; set; }
        public int AreaNumber { get; set; }
    }

    public class CardInfo
    {
        public int SiteCode { get; set; }
        public int CardNumber { get; set; }
    }
}
