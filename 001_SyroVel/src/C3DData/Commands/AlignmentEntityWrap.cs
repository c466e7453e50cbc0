/*
 * Wraps one alignment entity together with its non-null sub-entities, each bound to the shared HTM
 * parent. Plotting visits the sub-entities in order, and each one appends its own row to the
 * parent's horizontal list.
 */
using Autodesk.Civil.DatabaseServices;
using SyroVel.Utils;
using Exception = System.Exception;
using System.Collections.Generic;

namespace SyroVel.C3DData.Commands
{
    public class AlignmentEntityWrap
    {
        private AlignmentEntity _alignmentEntity;
        private List<AlignmentSubEntityWrap> _subEntities;
        private HTM _parent;

        public AlignmentEntityWrap(AlignmentEntity alignmentEntity, HTM parent)
        {
            _alignmentEntity = alignmentEntity;
            _parent = parent;

            InitSubEntities();
        }

        private void InitSubEntities()
        {
            _subEntities = new List<AlignmentSubEntityWrap>();

            for (int i = 0; i < _alignmentEntity.SubEntityCount; i++)
            {
                // Empty sub-entity slots are skipped, so the wrapped list may be shorter than
                // SubEntityCount.
                if (_alignmentEntity[i] == null) continue;
                _subEntities.Add(new AlignmentSubEntityWrap(_alignmentEntity[i], _parent));
            }
        }

        public void PlotHTable()
        {
            try
            {
                foreach (AlignmentSubEntityWrap subEntity in _subEntities)
                {
                    subEntity.PlotHTable();

                }
            }
            catch (Exception ex)
            {
                // Rethrows with the resource error text put in front of the message; the caught
                // exception is not kept as the inner exception.
                throw new Exception(Resources.Error(11) + ex.Message);
            }
        }

        public void PlotCTable()
        {
            foreach (AlignmentSubEntityWrap subEntity in _subEntities)
            {
                subEntity.PlotHTable();
            }
        }
    }
}
