/*
 * Bridges datacube events, raised through a shared static event, to archiver and client service
 * calls, and reports each outcome back on the event arguments. The first handler constructed
 * subscribes its DcubeEventHandler method to StaticEventUtilities.DcubeEventHandler under a lock.
 * Later instances leave an existing subscription as it is. When the event fires, the handler picks
 * a branch by the argument's Type, casts the arguments to the matching subtype and calls a freshly
 * created ArchiverClient or CVClient. It then writes the result, response and success flag onto
 * those same arguments. A failure in any branch is logged and turned into IsSuccessful false with
 * ErrorMsg set, so raisers read outcomes from the arguments instead of catching exceptions.
 */
using com.pelvevel.biz.Ediscovery;
using GALLANIX.CloudWebServices.Security;
using GALLANIX.WebServer.Services;
using CVIMWSDataContract;
using System;
using System.Collections.Generic;
using System.Web;

namespace GALLANIX.WebServer.Handlers.DM2
{
    public class DcubeBaseHandler : CVWebHandlerBase
    {
        /// <summary>
        /// The static event is checked for null both before and inside the lock, so concurrent
        /// first constructions subscribe only once. The static event then holds a delegate bound to
        /// that first instance, which keeps it reachable as the object whose method handles raised
        /// events.
        /// </summary>
        public DcubeBaseHandler(IServiceProvider provider = null) : base(provider)
        {
            if (StaticEventUtilities.DcubeEventHandler == null)
            {
                lock (StaticEventUtilities.LockDcubeEventHandler)
                {
                    if (StaticEventUtilities.DcubeEventHandler == null)
                    {
                        StaticEventUtilities.DcubeEventHandler += DcubeEventHandler;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new ArchiverClient on every read, so each branch below works with its own
        /// client object and none is shared between events.
        /// </summary>
        private ArchiverClient GetArchiverClient
        {
            get
            {
                return new ArchiverClient();
            }
        }

        /// <summary>
        /// Like GetArchiverClient, this creates a new CVClient on every read.
        /// </summary>
        private CVClient GetCVClient
        {
            get
            {
                return new CVClient();
            }
        }

        /// <summary>
        /// Catches all the dcube events and processes the corresponding request
        /// </summary>
        private void DcubeEventHandler(Object sender, DatacubeEventArgs args)
        {
            // A null argument is only logged, because there is no object to carry a status back to
            // the raiser.
            if (args != null)
            {
                Logger.Write(Services.Severity.Verbose, "Event type [" + args.Type.ToString() + "] raised");

                try
                {
                    // Types with no matching case pass through the switch untouched, leaving
                    // IsSuccessful and ErrorMsg as the raiser set them.
                    switch (args.Type)
                    {
                        case EventType.ConfigureAnalyticsScheduleEventArgs:

                            ConfigureAnalyticsScheduleEventArgs scheduleArgs = args as ConfigureAnalyticsScheduleEventArgs;

                            if (scheduleArgs != null)
                            {
                                CvEntitiesMsg.ClientEntity client = scheduleArgs.DsClient;
                                // genResp starts at its default and is filled by the call through
                                // ref. client is also passed by ref, but only the local variable
                                // can be reassigned; scheduleArgs.DsClient is not reassigned here.
                                AppMsg.GenericResp genResp = default;

                                scheduleArgs.IsSuccessful = GetArchiverClient.ConfigureAnalyticsSchedule(
                                    ref client,
                                    scheduleArgs.NMAClientId,
                                    scheduleArgs.JobSchedule,
                                    scheduleArgs.Disable,
                                    scheduleArgs.RunJobNow,
                                    scheduleArgs.DeleteSchedule,
                                    ref genResp);
                                // Status is copied after the call, so the raiser sees the
                                // service's generic response even when the returned flag is false.
                                scheduleArgs.Status = genResp;
                            }
                            else
                            {
                                throw new Exception("Incorrect format arguments received");
                            }
                            break;
                        case EventType.ConfigureNewDataSource:

                            ConfigureNewDataSourceEventArgs configureDsArgs = args as ConfigureNewDataSourceEventArgs;

                            // The null-conditional chain rejects arguments whose request, data
                            // source or client is missing, since the association below reads the
                            // client's id.
                            if (configureDsArgs != null && configureDsArgs?.Request?.dataSource?.client != null)
                            {

                                // Builds a single CLIENT association from the data source's
                                // client. For example, clientId 5 yields one entity with clientId
                                // 5, sent along with the request.
                                AppMsg.Associations associations = new AppMsg.Associations
                                {
                                    entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { _type_ = CvEntitiesMsg.EntityType.CLIENT, clientId = configureDsArgs.Request.dataSource.client.clientId } }
                                };


                                configureDsArgs.Response = GetArchiverClient.ConfigureNewDataSource(configureDsArgs.Request, associations);
                                // Success is set only after the service call returns. If the call
                                // throws, this line is skipped and the catch sets the flag to
                                // false.
                                configureDsArgs.IsSuccessful = true;
                            }
                            else
                            {
                                throw new Exception("Incorrect format arguments received or invalid client received");

                            }

                            break;
                        case EventType.ResetSubclientToCoreAssociationEventArgs:

                            ResetSubclientToCoreAssociationEventArgs resetAssocationArgs = args as ResetSubclientToCoreAssociationEventArgs;

                            // Here success is the service's own boolean result, not a fixed true.
                            if (resetAssocationArgs != null)
                                resetAssocationArgs.IsSuccessful = GetArchiverClient.ResetSubclientToCoreAssociation(resetAssocationArgs.SubClientId);

                            else
                            {
                                throw new Exception("Incorrect format arguments received");
                            }
                            break;
                        case EventType.SetArchivingPropertiesEventArgs:

                            SetArchivingPropertiesEventArgs setArchivingPropertiesArgs = args as SetArchivingPropertiesEventArgs;

                            if (setArchivingPropertiesArgs != null && setArchivingPropertiesArgs?.Request?.archivingDataSource?.subclientInfo != null)
                            {
                                // Same single-entity association as the data source case, but
                                // typed SUBCLIENT and keyed by the subclient id from the archiving
                                // data source.
                                AppMsg.Associations associations = new AppMsg.Associations
                                {
                                    entity = new List<CvEntitiesMsg.GenericEntity> { new CvEntitiesMsg.GenericEntity { _type_ = CvEntitiesMsg.EntityType.SUBCLIENT, subclientId = setArchivingPropertiesArgs.Request.archivingDataSource.subclientInfo.subclientId } }
                                };

                                setArchivingPropertiesArgs.Response = GetArchiverClient.SetArchivingProperties(setArchivingPropertiesArgs.Request, associations);
                                setArchivingPropertiesArgs.IsSuccessful = true;
                            }
                            else
                            {
                                throw new Exception("Incorrect format arguments received invalid subclient received");

                            }
                            break;
                        case EventType.ClientDelete:
                            ClientDeleteEventArgs clientDeleteEventArgs = args as ClientDeleteEventArgs;
                            if(clientDeleteEventArgs != null)
                            {
                                // The delete result is passed through XMLEncoder.encode before
                                // being stored, so the raiser receives the encoded form rather
                                // than the response object itself.
                                clientDeleteEventArgs.DeleteResponse = XmlManagedMsg.XMLEncoder.encode( 
                                    GetCVClient.DeleteClientEx(
                                    clientDeleteEventArgs.Associations, 
                                    clientDeleteEventArgs.UserId, 
                                    clientDeleteEventArgs.LocaleId, 
                                    clientDeleteEventArgs.ForceDelete));
                                clientDeleteEventArgs.IsSuccessful = true;
                            }
                            else
                            {
                                throw new Exception("Incorrect format arguments received for delete client");
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Every branch's failure ends here, including the format errors thrown above.
                    // The exception is logged and its message becomes ErrorMsg.
                    Logger.Write(Severity.Error, e);
                    args.IsSuccessful = false;
                    args.ErrorMsg = e.Message;
                }
            }
            else
            {
                Logger.Write(Severity.Error, "Empty arguments received");
            }

        }
    }
}
