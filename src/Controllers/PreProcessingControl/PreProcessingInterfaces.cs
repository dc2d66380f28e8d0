/*
 * Contracts for preprocessing setup. A loader loads PP DLLs and gives a client wrapper and a
 * config blob per Guid. A controller gives a PP client and PP configuration per personal
 * assistant. A PP client accepts a config blob and reports whether it is configured. Default
 * configurations are looked up by config type, stage and channel count.
 */
using System;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.MultiPa;

namespace MiteRia.Controllers.PreProcessingControl
{
    public enum ConfigType
    {
        PreProcessing = 0,
        Wov = 1
    }

    public enum StageType
    {
        FirstStage = 0,
        SecondStage = 1,
        ThirdStage = 2
    }

    public interface IDefaultConfigurationsControl
    {
        string GetConfiguration(ConfigType _configType, StageType _stage, int _channelsCount);
    }

    public interface IMultiPpDllController : IDisposable
    {
        IPpDllClient GetPpDllClient(PersonalAssistant _assistant);
        void LoadPpDlls();
        byte[] GetPpConfiguration(PersonalAssistant _assistant, int _channelsCount);
    }

    public interface IPpDllClient : IStreamingClient, IDisposable
    {
        IntelSstPpErrorCodes SendConfigBlob(byte[] _configBlob);
        bool IsConfigured { get; }
    }

    public interface IPpDllController
    {
        string GetSecondStagePpDllConfigurationFilePath(int _channelsCount, ref bool _isDefault);
    }

    public interface IPpDllLoader : IDisposable
    {
        IPpDllClientWrapper GetPpClientWrapper(Guid _guid);
        void LoadPpDlls();
        string GetPpConfigBlob(Guid _guid, int _channelsCount);
    }
}
