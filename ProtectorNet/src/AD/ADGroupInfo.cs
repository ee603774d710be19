/*
 * Mutable data holder pairing a group's names and path with a Guid identifier.
 */
using System;

namespace ProtectorNet.AD
{
    public class ADGroupInfo
    {
        public String Name { get; set; }
        public String FullName { get; set; }
        public String Path { get; set; }
        public Guid Id { get; set; }
    }
}
