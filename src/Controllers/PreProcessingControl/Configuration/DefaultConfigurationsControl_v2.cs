/*
 * Supplies preprocessing configurations from the default configs file name, passing the storage
 * provider and that name to the base class.
 */
using MiteRia.MultiPa;
using MiteRia.StorageControl;
using MiteRia.Logger;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public class DefaultConfigurationsControl_v2 : PpConfigurationsControl
    {
        public DefaultConfigurationsControl_v2(ImmutableStorageProvider _storageProvider, StageType stage = StageType.ThirdStage)
            : base(_storageProvider, PpConstVariables.PpDefaultConfigsFileName)
        {
        }
    }
}
