/*
 * Turns each camera integrator and its cameras into rendered view strings, picking a renderer by
 * the integrator's type and collecting the output per integrator. Integrators with no renderer, or
 * whose rendering throws, are logged and left out of the result, so one failure does not stop the
 * others.
 */
using log4net;
using Newtonsoft.Json;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;

namespace ProtectorNet.CameraIntegration
{
    public static class CameraDisplayRenderer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CameraDisplayRenderer));

        /// <summary>
        /// The dictionary's value for each key is the camera list handed to that integrator's
        /// renderer. The result is never null, and its dictionary holds only integrators that
        /// rendered without error.
        /// </summary>
        public static CameraDisplayRendererResult GenerateCameraViews(Dictionary<CameraIntegrator, List<Camera>> integrators)
        {
            CameraDisplayRendererResult result = new CameraDisplayRendererResult();
            foreach (CameraIntegrator integrator in integrators.Keys)
            {
                try
                {                    
                    log.DebugFormat("Rendering camera view of type {0} to string", integrator.IntegratorType);

                    ICameraDisplayRenderer renderer = null;
                    // Only ValnebexV1 has a renderer here. A new integrator type needs a case in this
                    // switch, or it will only log a warning.
                    switch (integrator.IntegratorType)
                    {
                        case CameraIntegratorType.ValnebexNet:
                            renderer = new ValnebexV1.ValnebexV1CameraRenderer();
                            break;
                        default:
                            break;
                    }
                    if (renderer != null)
                    {
                        var cameraView = renderer.RenderIntegratorsByType(integrator, integrators[integrator]);
                        // If the renderer throws, the catch below runs before this line, so
                        // nothing is added for that integrator.
                        result.CameraViews.Add(integrator, cameraView);
                    }
                    else
                    {
                        log.WarnFormat("No renderer found for integrator type {0}", integrator.IntegratorType);
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Failed to get display renderer for integrator type {integrator.IntegratorType}.", ex);
                }
            }
            return result;
        }
    }


    /// <summary>
    /// Each value is the string array a renderer returned for that integrator.
    /// </summary>
    public class CameraDisplayRendererResult
    {
        public Dictionary<CameraIntegrator, string[]> CameraViews { get; set; }
        public CameraDisplayRendererResult()
        {
            CameraViews = new Dictionary<CameraIntegrator, string[]>();
        }
    }
}
