// Stand-in for the Datacube events of com.pelvevel.biz.Ediscovery: business code raises them through StaticEventUtilities.DcubeEventHandler and the web handlers serve them.
using System;

namespace com.pelvevel.biz.Ediscovery
{
    public static partial class StaticEventUtilities
    {
        /// <summary>The sink that serves Datacube events; a handler joins it once.</summary>
        public static EventHandler<DatacubeEventArgs> DcubeEventHandler;

        public static readonly object LockDcubeEventHandler = new object();
    }

    public enum EventType
    {
        ConfigureAnalyticsScheduleEventArgs,
        ConfigureNewDataSource,
        ResetSubclientToCoreAssociationEventArgs,
        SetArchivingPropertiesEventArgs,
        ClientDelete
    }

    public partial class DatacubeEventArgs : EventArgs
    {
        public DatacubeEventArgs(EventType type)
        {
            Type = type;
        }

        public EventType Type { get; private set; }
        public bool IsSuccessful { get; set; }
        public string ErrorMsg { get; set; }
    }

    public partial class ConfigureAnalyticsScheduleEventArgs : DatacubeEventArgs
    {
        public ConfigureAnalyticsScheduleEventArgs() : base(EventType.ConfigureAnalyticsScheduleEventArgs) { }

        public CvEntitiesMsg.ClientEntity DsClient { get; set; }
        public int NMAClientId { get; set; }
        public string JobSchedule { get; set; }
        public bool Disable { get; set; }
        public bool RunJobNow { get; set; }
        public bool DeleteSchedule { get; set; }
        public AppMsg.GenericResp Status { get; set; }
    }

    public partial class ConfigureNewDataSourceEventArgs : DatacubeEventArgs
    {
        public ConfigureNewDataSourceEventArgs() : base(EventType.ConfigureNewDataSource) { }

        public CVIMWSDataContract.ConfigureDataSourceReq Request { get; set; }
        public CVIMWSDataContract.ConfigureDataSourceResp Response { get; set; }
    }

    public partial class ResetSubclientToCoreAssociationEventArgs : DatacubeEventArgs
    {
        public ResetSubclientToCoreAssociationEventArgs() : base(EventType.ResetSubclientToCoreAssociationEventArgs) { }

        public int SubClientId { get; set; }
    }

    public partial class SetArchivingPropertiesEventArgs : DatacubeEventArgs
    {
        public SetArchivingPropertiesEventArgs() : base(EventType.SetArchivingPropertiesEventArgs) { }

        public CVIMWSDataContract.SetArchivingPropertiesReq Request { get; set; }
        public CVIMWSDataContract.SetArchivingPropertiesResp Response { get; set; }
    }

    public partial class ClientDeleteEventArgs : DatacubeEventArgs
    {
        public ClientDeleteEventArgs() : base(EventType.ClientDelete) { }

        public AppMsg.Associations Associations { get; set; }
        public int UserId { get; set; }
        public int LocaleId { get; set; }
        public bool ForceDelete { get; set; }
        public string DeleteResponse { get; set; }
    }
}
