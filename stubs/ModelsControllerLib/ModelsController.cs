// Stand-in for the external models controller library (IntelModelsControllerLib) that the
// service uses to find user models: a models folder holds one folder per microphone (by friendly
// name) with the microphone's LPE package (*.lpe) and one folder per user key phrase with the
// phrase model and the speaker profile ("speaker_*").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IntelModelsControllerLib
{
    public class ModelsController : IDisposable
    {
        private readonly string m_modelsPath;
        private string m_selectedMicrophone;

        public ModelsController(string _modelsPath)
        {
            m_modelsPath = _modelsPath;
        }

        public List<string> GetMicsList()
        {
            return Directory.GetDirectories(m_modelsPath).Select(Path.GetFileName).OrderBy(name => name).ToList();
        }

        public bool LpePackageExists(string _micFriendlyName)
        {
            string micPath = Path.Combine(m_modelsPath, _micFriendlyName);
            return Directory.Exists(micPath) && Directory.GetFiles(micPath, "*.lpe").Any();
        }

        public void SelectMicrophone(string _micFriendlyName)
        {
            m_selectedMicrophone = _micFriendlyName;
        }

        public string GetLpePackagePath()
        {
            return Directory.GetFiles(Path.Combine(m_modelsPath, m_selectedMicrophone), "*.lpe").OrderBy(file => file).First();
        }

        /// <summary>
        /// Fills one name and one row of two paths (phrase model, speaker profile) per key phrase
        /// folder of the selected microphone, as many as the arrays hold; returns the count.
        /// </summary>
        public int GetKeyPhrasesFiles(ref string[] _keyPhrasesNames, ref string[,] _keyPhrasesPaths)
        {
            string micPath = Path.Combine(m_modelsPath, m_selectedMicrophone ?? string.Empty);
            string[] phraseDirs = Directory.Exists(micPath) ? Directory.GetDirectories(micPath).OrderBy(dir => dir).ToArray() : new string[0];
            int count = Math.Min(phraseDirs.Length, _keyPhrasesNames.Length);
            for (int i = 0; i < count; i++)
            {
                string[] files = Directory.GetFiles(phraseDirs[i]).OrderBy(file => file).ToArray();
                _keyPhrasesNames[i] = Path.GetFileName(phraseDirs[i]);
                _keyPhrasesPaths[i, 0] = files.FirstOrDefault(file => !Path.GetFileName(file).StartsWith("speaker_"));
                _keyPhrasesPaths[i, 1] = files.FirstOrDefault(file => Path.GetFileName(file).StartsWith("speaker_"));
            }

            return count;
        }

        public void Dispose()
        {
        }
    }
}
