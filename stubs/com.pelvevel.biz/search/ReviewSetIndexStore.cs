// Stand-in for com.pelvevel.biz.search.ReviewSetIndexStore: copies review-set items into the index.
using System;

namespace com.pelvevel.biz.search
{
    public partial class ReviewSetIndexStore
    {
        public int CopyItemsFromDb(int userId, string containerGuid, string lastResultSetId, int dbBatchSize, int solrBatchSize)
        {
            throw new NotImplementedException();
        }
    }
}
