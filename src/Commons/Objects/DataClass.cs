/*
 * The base of every record a provider hands to the collector: a class version and the time the
 * record stands for.
 */
using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    public abstract class DataClass
    {
        public abstract string ClassVersion { get; }

        public virtual DateTime DateTime { get; set; }
    }
}
