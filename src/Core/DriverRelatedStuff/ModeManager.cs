/*
 * Tracks which modes each module may use and which modes each module currently holds. Initialize
 * copies a capability map from mode id to supporting module ids and starts an empty occupancy list
 * for every mode. AssignMode takes the first mode, in dictionary enumeration order, that supports
 * the module and is not already held by that module, and records it. FreeMode removes the record.
 * Occupancy is tracked per module, so different modules may share a mode, but one module holds a
 * given mode at most once.
 */
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MiteRia.Core.DriverRelatedStuff
{
    public class ModeManager : IModeManager
    {
        /// <summary>
        /// Both maps start empty, so AssignMode returns false and FreeMode does nothing until
        /// Initialize runs.
        /// </summary>
        public ModeManager()
        {
            m_modeVsModuleSupportList = new Dictionary<Guid, List<Guid>>();
            m_modeVsModuleOccupancyList = new Dictionary<Guid, List<Guid>>();
        }

        public void Initialize(Dictionary<Guid, List<Guid>> _modeCapabilities)
        {
            m_modeVsModuleSupportList = new Dictionary<Guid, List<Guid>>();
            foreach (var capability in _modeCapabilities)
            {
                // Each list is copied, so later changes to the caller's lists do not affect this
                // manager.
                m_modeVsModuleSupportList[capability.Key] = new List<Guid>(capability.Value);
            }

            // Reinitializing drops every existing assignment and leaves one empty occupancy list
            // per supported mode.
            m_modeVsModuleOccupancyList.Clear();
            m_modeVsModuleSupportList.Keys.ToList().ForEach(key => m_modeVsModuleOccupancyList[key] = new List<Guid>());

            AudioServiceLogger.Instance.LogInfoMessage("ModeManager initialized with given support:\n " + DictToString(m_modeVsModuleSupportList), ServiceLogComponentsMask.ModeManager);
        }

        public bool AssignMode(Guid _moduleId, out Guid _modeId)
        {
            _modeId = Guid.Empty;
            // For example, if modes A and B both list module M, the first call gives A, the second
            // gives B and the third finds no free mode and returns false.
            foreach (var mode in m_modeVsModuleSupportList.Where(kvp => kvp.Value.Contains(_moduleId)).Select(kvp => kvp.Key))
            {
                if (!m_modeVsModuleOccupancyList[mode].Contains(_moduleId))
                {
                    _modeId = mode;
                    m_modeVsModuleOccupancyList[mode].Add(_moduleId);
                    AudioServiceLogger.Instance.LogVerboseMessage(ToString(), ServiceLogComponentsMask.ModeManager);
                    break;
                }
            }

            return _modeId != Guid.Empty;
        }

        /// <summary>
        /// An unknown mode is ignored, and removing a module that does not hold the mode leaves the
        /// list unchanged.
        /// </summary>
        public void FreeMode(Guid _moduleId, Guid _modeId)
        {
            if (m_modeVsModuleOccupancyList.ContainsKey(_modeId))
            {
                m_modeVsModuleOccupancyList[_modeId].Remove(_moduleId);
                AudioServiceLogger.Instance.LogVerboseMessage(ToString(), ServiceLogComponentsMask.ModeManager);
            }
        }

        public override string ToString()
        {
            return "ModeManager current occupancy:\n" + DictToString(m_modeVsModuleOccupancyList);
        }

        private string DictToString(Dictionary<Guid, List<Guid>> _dict)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (var kvp in _dict)
            {
                stringBuilder.AppendLine($"{kvp.Key} - {String.Join(" ", kvp.Value)}");
            }

            return stringBuilder.ToString();
        }

        #region Members

        private Dictionary<Guid, List<Guid>> m_modeVsModuleSupportList;
        private Dictionary<Guid, List<Guid>> m_modeVsModuleOccupancyList;

        #endregion
    }
}
