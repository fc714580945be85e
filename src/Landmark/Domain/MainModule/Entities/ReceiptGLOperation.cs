namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// What a receipt post does: only look (View), post the payments (Post), and the invoice variants.
    /// </summary>
    public enum ReceiptGLOperation
    {
        None = 0,
        View = 1,
        Post = 2,
        eRegular = 3,
        PayForEachInvoice = 4
    }
}
