/*
 * Creates Stripe Checkout sessions that charge a plan's price once by card, and returns the hosted
 * page URL for redirecting plus the session id. The constructor sets the process-wide Stripe API
 * key, so it must run before any session is created.
 */
using Microsoft.Extensions.Configuration;
using Stripe;
using Stripe.Checkout;
using System;
using System.Collections.Generic;

namespace PowerCoach.Service
{
    public class StripeService
    {
        private readonly IConfiguration _configuration;

        public StripeService(IConfiguration configuration)
        {
            _configuration = configuration;
            StripeConfiguration.ApiKey = _configuration["Stripe:SecretKey"];
        }

        public (string SessionUrl, string SessionId) CreateCheckoutSession(int planId)
        {
            // Only plans 2 and 3 have a price; any other id throws ArgumentException before Stripe
            // is contacted.
            var priceId = planId switch
            {
                2 => "price_PLAN2_PLACEHOLDER",
                3 => "price_PLAN3_PLACEHOLDER",
                _ => throw new ArgumentException("Neplatný plán")
            };

            // When redirecting, Stripe fills the {CHECKOUT_SESSION_ID} token in SuccessUrl with
            // the session id.
            var options = new SessionCreateOptions
            {
                PaymentMethodTypes = new List<string> { "card" },
                LineItems = new List<SessionLineItemOptions>
                {
                    new SessionLineItemOptions
                    {
                        Price = priceId,
                        Quantity = 1
                    }
                },
                Mode = "payment",
                SuccessUrl = "https://localhost:7188/Auth/SubscriptionSuccess/{CHECKOUT_SESSION_ID}",
                CancelUrl = "https://localhost:7188/Auth/SubscriptionFailed"
            };

            var service = new SessionService();
            // This is a synchronous API call; Stripe errors surface as StripeException.
            var session = service.Create(options);

            return (session.Url, session.Id);
        }
    }
}
