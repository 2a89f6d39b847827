/*
 * Wraps the platform's order number generator so an order group keeps one number. The first call
 * generates a number through the wrapped generator and stores it in the group's properties under
 * the temporary field. Later calls for the same group return the stored value.
 */
using EPiServer.Commerce.Order;
using EPiServer.Commerce.Storage;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    /// <summary>
    /// OrderNumberGeneratorDecorator
    /// </summary>
    public class OrderNumberGeneratorDecorator : IOrderNumberGenerator
    {
        #region Field
        /// <summary>
        /// The wrapped generator; it is only called when the group has no stored number.
        /// </summary>
        private readonly IOrderNumberGenerator _inner;
        #endregion

        #region Constructor
        /// <summary>
        /// OrderNumberGeneratorDecorator
        /// </summary>
        /// <param name="inner"></param>
        public OrderNumberGeneratorDecorator(IOrderNumberGenerator inner)
        {
            _inner = inner;
        }
        #endregion

        #region Methods
        /// <summary>
        /// GenerateOrderNumber
        /// </summary>
        /// <param name="orderGroup"></param>
        /// <returns></returns>
        public string GenerateOrderNumber(IOrderGroup orderGroup)
        {
            // Use decorator here that we can save the generated order number in cart to the order number episerver generated
            var orderNumber = orderGroup.Properties[GenopayConstants.CartOrderNumberTempField];

            // A missing property and an empty string both count as no number; any other stored
            // object is returned in its string form.
            if (string.IsNullOrEmpty(orderNumber?.ToString()))
            {
                // The inner generator's result is both stored and returned, so the next call for
                // this group takes the stored branch.
                var tempNumber = _inner.GenerateOrderNumber(orderGroup);
                // save to cart
                orderGroup.Properties[GenopayConstants.CartOrderNumberTempField] = tempNumber;
                return tempNumber;
            }
            
            return orderNumber.ToString();
        }
        #endregion  
    }
}
