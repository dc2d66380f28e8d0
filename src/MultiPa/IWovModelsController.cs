namespace MiteRia.MultiPa
{
    using System.Collections.Generic;
    using MiteRia.DataTypes;
    using MiteRia.Misc.DirectoryExplorer;

    /// <summary>
    /// Interface of directory explorer builders
    /// </summary>
    public interface IWovModelsController
    {
        /// <summary>
        /// Gets the models explorer for SinglePa on a given language and a specific personal assistant
        /// </summary>
        /// <param name="_assistant">Personal assistant requested</param>
        /// <param name="_language">Requested language</param>
        /// <returns>Single PA models explorer</returns>
        ISinglePaModelsExplorer GetSinglePaDirectoryExplorer(PersonalAssistant _assistant, string _language);

        /// <summary>
        /// Gets the MultiPA models explorer on a specific language
        /// </summary>
        /// <param name="_language">Requested language</param>
        /// <param name="_stage">Requested configuration stage</param>
        /// <returns>MultiPa models explorer</returns>
        IMultiPaModelsExplorer GetMultiPaDirectoryExplorer(string _language, ConfigurationStage _stage);

        /// <summary>
        /// Gets the list of supported languages for a given type, either SinglePa or MultiPa
        /// </summary>
        /// <param name="_appAcronym">Personal Assistants application acronym</param>
        /// <param name="_directoryType">Type requested, it can be SinglePa or MultiPa</param>
        /// <param name="_supportedLanguages">Out parareter of suppported languages (collection of language IDs)</param>
        void GetSupportedLanguages(string _appAcronym, DirectoryType _directoryType, out IEnumerable<uint> _supportedLanguages);

        /// <summary>
        /// Gets an universal file path
        /// </summary>
        /// <param name="_file">Requested file</param>
        /// <returns>File path on filesystem</returns>
        string GetUniversalFile(UniversalFilesExplorer.UniversalFile _file);
    }
}
