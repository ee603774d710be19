/*
 * Declares tracking of panels from their pre-login command and model. MAC addresses are associated
 * with or unassociated from a tenant Guid, and panels are listed per tenant.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public interface IUnknownPanelTracker
    {
        UnknownPanelConfig Config { get; }

        UnknownPanel Track(PreLoginPanelCommand preLogin, int model);

        void Associate(string macAddress, Guid tenant);
        void Associate(List<string> macAddresses, Guid tenant);
        void Unassociate(Guid tenant);
        void Unassociate(string macAddress);
        void Remove(string macAddress);

        List<UnknownPanel> GetPanels(ITenantConfig config);
    }
}
