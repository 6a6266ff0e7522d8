/*
 * Wraps a DataCompare and exposes its tables, schema, change lists and change-set serializers to
 * automation hooks. The wrapper owns the DataCompare, so Dispose releases it. After that, every
 * other member reads from a disposed object.
 */
using Belverel.DataSync.Engine;
using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class ProjectAutomationCompareResult : IDisposable
    {
        private readonly DataCompare _dataCompare;

        private ProjectAutomationResultCancellation _cancel;

        public DataTableStore TableA
        {
            get
            {
                return this._dataCompare.TableA;
            }
        }

        public DataTableStore TableB
        {
            get
            {
                return this._dataCompare.TableB;
            }
        }

        /// <summary>
        /// Updated maps to the compare's Changed list, New maps to Missing, and Deleted maps to
        /// Added. Anyone editing these should keep that mapping, because the names do not match one
        /// to one.
        /// </summary>
        public List<DataCompareItem> Updated
        {
            get
            {
                return this._dataCompare.Changed;
            }
        }

        public List<DataCompareItem> New
        {
            get
            {
                return this._dataCompare.Missing;
            }
        }

        public List<DataCompareItem> Deleted
        {
            get
            {
                return this._dataCompare.Added;
            }
        }

        public DataSchema Schema
        {
            get
            {
                return this._dataCompare.Schema;
            }
        }

        public bool HasChanges
        {
            get
            {
                return this._dataCompare.HasChanges();
            }
        }

        /// <summary>
        /// Plain settable slot. This class never reads or acts on it.
        /// </summary>
        public ProjectAutomationResultCancellation Cancel
        {
            get
            {
                return this._cancel;
            }
            set
            {
                this._cancel = value;
            }
        }

        public ProjectAutomationCompareResult(DataCompare dc)
        {
            this._dataCompare = dc;
        }

        public DataCompareChangeSet GetChangeSets()
        {
            return this._dataCompare.GetChangeSets();
        }

        public DataCompareChangeSetXmlSerializer GetChangeSetSerializer()
        {
            // Each call creates a new serializer over the same DataCompare, so the serializer is
            // valid only until this result is disposed.
            return new DataCompareChangeSetXmlSerializer(this._dataCompare);
        }

        public DataCompareChangeSetOuvviXmlSerializer GetOuvviChangeSetSerializer()
        {
            return new DataCompareChangeSetOuvviXmlSerializer(this._dataCompare);
        }

        /// <summary>
        /// The null check lets Dispose run even when the result was built without a compare.
        /// </summary>
        public void Dispose()
        {
            if (this._dataCompare != null)
            {
                this._dataCompare.Dispose();
            }
        }
    }
}
