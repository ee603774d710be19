namespace ProtectorNet
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class CameraPresetandIntegratorFlags : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CameraPresetandIntegratorFlags));
        
        string IMigrationMetadata.Id
        {
            get { return "201602031739532_Camera Preset and Integrator Flags"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
