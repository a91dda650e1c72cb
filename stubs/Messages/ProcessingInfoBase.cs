// Stand-in for the product's global ProcessingInfoBase message base class.
public partial class ProcessingInfoBase
{
}
