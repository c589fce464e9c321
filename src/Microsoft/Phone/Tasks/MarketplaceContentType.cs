/*
 * The kinds of store content that MarketplaceDetailTask takes; Applications is the only one.
 */
namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications
    }
}
