// Stand-in for com.pelvevel.biz.sea.SEMetaInfoHandler: meta information of the data-cube engine.
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.sea
{
    public partial class SEMetaInfoHandler
    {
        public SEGenericMetaInfo getInfo(int userId, SEGenericMetaInfo request)
        {
            throw new NotImplementedException();
        }
    }
}
