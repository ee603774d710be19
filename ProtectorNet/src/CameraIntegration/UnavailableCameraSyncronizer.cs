// Stand-in: the camera syncronizers of the Milestone, ExacqVision, Valerus and DW Spectrum video
// servers. The commit holds none of their protocols, so each call answers with a
// SyncronizeFailedException, which CameraIntegrationService already reports to its caller.
using System.Collections.Generic;
using ProtectorNet.Db;

namespace ProtectorNet.CameraIntegration
{
    public class UnavailableCameraSyncronizer : ICameraSyncronizer
    {
        public bool SupportsGroups { get { return false; } }

        public SyncronizerResult SyncronizeCameras(MainDatabaseContext db, CameraIntegrator integrator, int maxAttemptsOnFalied = 3,
            int delayBetweenFailed = 1000, List<string> groups = null)
        {
            throw new SyncronizeFailedException("Integrator type not supported by this server");
        }

        public List<KeyValuePair<string, string>> GetGroups(CameraIntegrator integrator, int maxAttemptsOnFalied = 3,
            int delayBetweenFailed = 1000)
        {
            throw new SyncronizeFailedException("Integrator type not supported by this server");
        }
    }
}

namespace ProtectorNet.CameraIntegration.MilestoneV1
{
    public class MilestoneV1CameraSyncronizer : UnavailableCameraSyncronizer
    {
    }
}

namespace ProtectorNet.CameraIntegration.ExacqV1
{
    public class ExacqV1CameraSyncronizer : UnavailableCameraSyncronizer
    {
    }
}

namespace ProtectorNet.CameraIntegration.Valerus
{
    public class ValerusCameraSyncronizer : UnavailableCameraSyncronizer
    {
    }
}
