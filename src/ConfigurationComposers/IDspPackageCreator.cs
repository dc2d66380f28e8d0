/*
 * Contract for merging acoustic-model, constraints and PA model files into one byte array.
 */
using System.Collections.Generic;

namespace MiteRia.ConfigurationComposers
{
    public interface IDspPackageCreator
    {
        byte[] MergeModels(string _acousticModel, string _constraintsFile, IEnumerable<string> _paModels);
    }
}
