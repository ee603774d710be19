/*
 * Turns a ValnebexV1 integrator and its cameras into external page URLs, one per video matrix.
 * RenderIntegratorsByType first builds the root address, then splits the cameras into chunks no
 * larger than the preferred matrix, capped at 16. Each chunk then becomes a generate-index-html
 * URL that carries the escaped user name and password and one LiveDevice parameter per camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ProtectorNet.Common;
using ProtectorNet.Db;

namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    public class ValnebexV1CameraRenderer : ICameraDisplayRenderer
    {
        public RendererOutputType RendererType => RendererOutputType.ExternalPage;
        public int MaxCamerasPerMatrix => 16;

        public string[] RenderIntegratorsByType(CameraIntegrator integrator, IEnumerable<Camera> cameras)
        {
            List<List<Camera>> chunks = null;
            int matrixSize = 0;
            string rootURI = GetRoolURI(integrator);

            chunks = SplitCamerasIntoChunks(cameras, (int)integrator.PreferedVideoMatrix, out matrixSize);

            return BuildCameraUriStrings(integrator, chunks, rootURI, matrixSize);
        }

        private string[] BuildCameraUriStrings(CameraIntegrator integrator, List<List<Camera>> cameras, string rootUri, int matrixSize)
        {
            var outputURIs = new List<string>();

            foreach (var item in cameras)
            {
                var entryPage = String.Format("{0}/integration/generate-index-html?UserName={1}&password={2}{3}",
                                                rootUri,
                                                Uri.EscapeDataString(integrator.Username ?? ""),
                                                Uri.EscapeDataString(integrator.Password ?? ""),
                                                BuildCameraString(item, matrixSize));

                outputURIs.Add(entryPage);
            }

            return outputURIs.ToArray();
        }

        /// <summary>
        /// Example: 20 cameras with modifier 9 give matrixSize 9 and ceil(20/9) = 3 chunks of 9, 9
        /// and 2. Five cameras with modifier 0 give matrixSize 16 and one chunk of 5. The sequence
        /// is counted and then skipped into once per chunk, so it must be safe to enumerate several
        /// times.
        /// </summary>
        private List<List<Camera>> SplitCamerasIntoChunks(IEnumerable<Camera> cameras, int modifier, out int matrixSize)
        {
            var chunks = new List<List<Camera>>();

            // assume default, as this will be flowing from UI
            if (modifier == 0)
            {
                modifier = MaxCamerasPerMatrix;
            }

            // setup the matrix
            matrixSize = (modifier > 0) ? modifier : cameras.Count();

            if (matrixSize > MaxCamerasPerMatrix)
            {
                matrixSize = MaxCamerasPerMatrix;
            }

            int remainder;
            // A list smaller than one matrix still yields one chunk, so an empty camera list
            // produces one URL with no LiveDevice parameters.
            if (cameras.Count() < matrixSize)
            {
                remainder = 1;
            }
            else
            {
                remainder = (int)Math.Ceiling((double)cameras.Count() / matrixSize);
            }

            // chunk out the cameras
            for (int i = 0; i < remainder; i++)
            {
                chunks.Add(cameras.Skip(matrixSize * i).Take(matrixSize).ToList());
            }

            return chunks;
        }

        private string GetRoolURI(CameraIntegrator integrator)
        {
            var needsScheme = integrator.Address != null && !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) && !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase);
            var prefix = string.Format("{0}{1}", needsScheme ? "http://" : "", integrator.Address);

            return prefix;
        }

        private string BuildCameraString(IEnumerable<Camera> cameras, int matrixSize)
        {
            int counter = 1;
            var sb = new StringBuilder();
            foreach (var cam in cameras)
            {
                // Numbering restarts at 1 in each chunk, and each value is
                // CameraAddress3;CameraAddress1;1.
                sb.AppendFormat("&LiveDevice{0}={1};{2};1", counter, cam.CameraAddress3, cam.CameraAddress1);
                counter++;
            }

            return sb.ToString();
        }
    }
}
