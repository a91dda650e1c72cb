// Stand-in for the model-training handler while the project's own MLHandler (same name, nearer namespace) is outside the build.
using System;
using System.Collections.Generic;

namespace com.pelvevel.biz.sea.DML2Handler.ML
{
    public partial class MLHandler
    {
        public CVGuiMsg.GenericResp DeleteTrainingArtifacts(List<DM2ContentIndexingDataContract.ContentAnalyzer> caList, int caCloudId, int entityId)
        {
            throw new NotImplementedException();
        }
    }
}
