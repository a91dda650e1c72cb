// Stand-in for com.pelvevel.biz.search.SearchImpl's index-server list and discovery criteria (the request as a query string).
using System.Collections.Generic;
using System.Linq;
using CommServe;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.search
{
    public partial class SearchImpl
    {
        public static List<CIServer> getAllCIServers()
        {
            return Store.Rows("ciservers").Select(c => IndexServer.ToMessage<CIServer>(c)).ToList();
        }

        /// <summary>The request's keywords and filter groups as one query: fields as FIELD:value, groups joined by AND.</summary>
        public string GetDiscoveryCriteriaQuery(CVSearchReq req)
        {
            CvAdvancedSearchGroup adv = req?.advSearchGrp;
            IEnumerable<CVSearchFilter> filters = new[] { adv?.commonFilter, adv?.fileFilter, adv?.emailFilter }.Where(g => g != null).SelectMany(g => g)
                .SelectMany(g => new[] { g.filter }.Concat(g.filters ?? new List<CVSearchFilter>())).Where(f => f?.filters?.Count > 0);
            List<string> parts = filters.Select(f => "(" + string.Join(Operator(f.interFilterOP), f.filters.Select(Criterion)) + ")").ToList();
            if (!string.IsNullOrWhiteSpace(adv?.cvSearchKeyword?.keyword))
            {
                parts.Insert(0, "(" + adv.cvSearchKeyword.keyword + ")");
            }
            return parts.Count == 0 ? "*:*" : string.Join(" AND ", parts);
        }

        private static string Operator(IRBooleanOperator op)
        {
            return op == IRBooleanOperator.OR ? " OR " : op == IRBooleanOperator.NOT_EQUAL ? " NOT " : " AND ";
        }

        private static string Criterion(FieldValue fieldValue)
        {
            List<string> values = (fieldValue.fieldValues?.values ?? new List<string>()).Where(v => v != null).Select(v => v.Contains(' ') ? "\"" + v + "\"" : v).ToList();
            if (fieldValue.fieldValues?.isRange == true)
            {
                return fieldValue.field + ":[" + values.FirstOrDefault() + " TO " + (values.Skip(1).FirstOrDefault() ?? "*") + "]";
            }
            string any = "(" + string.Join(" OR ", values.Select(v => fieldValue.field + ":" + v)) + ")";
            return fieldValue.intraFieldOp == IRBooleanOperator.NOT_EQUAL ? "NOT " + any : any;
        }
    }
}
