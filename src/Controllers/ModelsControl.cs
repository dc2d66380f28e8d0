/*
 * Owns one Intel models controller and its lifetime: SetModelsPath replaces it whenever the folder
 * changes, and the query methods use whichever controller is current. GetUserKeyPhrasesModels
 * needs an earlier SetModelsPath with an existing, non-empty folder, while GetLpePackagePath
 * returns an empty string when there is no controller. Dispose releases the controller once, and
 * later calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;

using IntelModelsControllerLib;

namespace MiteRia.Controllers
{
    public class ModelsControl : IDisposable
    {
        /// <summary>
        /// Set after the first Dispose so the controller is never disposed twice.
        /// </summary>
        private bool m_disposed = false;

        // Models controller
        private ModelsController m_modelsController = null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (m_modelsController != null)
                {
                    m_modelsController.Dispose();
                    m_modelsController = null;
                }

                m_disposed = true;
            }
        }

        public void SetModelsPath (string modelsPath)
        {
            // Comparing with the stored path first avoids rebuilding the controller for the same
            // folder.
            if (modelsPath == m_modelsPath)
            {
                // Models path already set and the models controller is already initialized
                return;
            }

            // An empty string skips the existence check so it can clear the current controller; a
            // missing folder keeps the old path and controller.
            if (!Directory.Exists(modelsPath) && modelsPath != string.Empty)
            {
                // The provided path is not correct
                return;
            }

            m_modelsPath = modelsPath;

            if (m_modelsController != null)
            {
                // Dispose the current models controller
                m_modelsController.Dispose();
                m_modelsController = null;
            }

            // An empty path leaves no controller, so later queries see null.
            if (!string.IsNullOrEmpty(modelsPath))
            {
                // Initialize a new models controller
                m_modelsController = new ModelsController(modelsPath);
            }
        }

        public string GetLpePackagePath(string micFriendlyName)
        {
            if (string.IsNullOrEmpty(micFriendlyName))
            {
                throw new ArgumentNullException("Invalid microphone friendly name!");
            }

            if (m_modelsController == null)
            {
                return "";
            }

            // SelectMicrophone changes the controller's state, so the next GetLpePackagePath call
            // reports that microphone's package.
            if (m_modelsController.LpePackageExists(micFriendlyName))
            {
                // The selected microphone has an LPE
                m_modelsController.SelectMicrophone(micFriendlyName);
                return m_modelsController.GetLpePackagePath();
            }
            else
            {
                // Get the first microphone that has an LPE
                List<string> micsList = m_modelsController.GetMicsList();
                // Microphones are tried in list order: with mics A (no package) and B (package), B
                // is selected.
                foreach (string micName in micsList)
                {
                    if (!string.IsNullOrEmpty(micName) && m_modelsController.LpePackageExists(micName))
                    {
                        m_modelsController.SelectMicrophone(micName);
                        return m_modelsController.GetLpePackagePath();
                    }
                }

                return "";
            }
        }

        public int GetUserKeyPhrasesModels(out string[] _keyPhrasesNames, out string[,] _keyPhrasesPaths)
        {
            if (m_modelsController == null)
            {
                throw new InvalidOperationException("Models controler is null!");
            }

            // Room for five key phrase names with two paths each, filled by the controller through
            // the ref arguments.
            _keyPhrasesNames = new string[5];
            _keyPhrasesPaths = new string[5, 2];

            return m_modelsController.GetKeyPhrasesFiles(ref _keyPhrasesNames, ref _keyPhrasesPaths);
        }

        /// <summary>
        /// Starts empty, so SetModelsPath("") on a new instance returns early without creating a
        /// controller.
        /// </summary>
        private string m_modelsPath = "";
    }
}
