/*
 * On startup, after the web initialization module, ensures the commerce payment method table holds
 * a row keyed "Genoapay" and one keyed "Latitudepay", creating and saving each that is missing.
 * Both new rows point at the same gateway class and the same OtherPayment implementation class, so
 * they differ only in keyword, name and description. Rows already present are left untouched, so
 * running this again neither duplicates nor overwrites them.
 */
using System;
using System.Linq;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Web;
using Mediachase.Commerce.Core;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;
using Mediachase.Commerce.Plugins.Payment;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.InitializationModules
{
	[ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
	[InitializableModule]
	public class PaymentMethodInitializationModule : IInitializableModule
	{
		#region IInitializableModule implementation
		public void Initialize(InitializationEngine context)
		{
			// Methods are read for the current site language; if the table or its method rows are
			// null, nothing is registered.
			var paymentTable = PaymentManager.GetPaymentMethods(SiteContext.Current.LanguageName);
			if (paymentTable?.PaymentMethod != null)
			{
				// The match is exact on SystemKeyword, and the extension methods select these same
				// two keywords by name.
				var genoapay = paymentTable.PaymentMethod.FirstOrDefault(p => p.SystemKeyword == GenopayConstants.GenoapaySystemName);
				if (genoapay == null)
				{
					genoapay = paymentTable.PaymentMethod.NewPaymentMethodRow();
					genoapay.PaymentMethodId = Guid.NewGuid();
					// New rows get the language used for the lookup above, so the next start finds them.
					genoapay.LanguageId = SiteContext.Current.LanguageName;
					genoapay.SystemKeyword = GenopayConstants.GenoapaySystemName;
					genoapay.Name = "Genoapay";
					genoapay.IsActive = true;
					genoapay.IsDefault = false;
					genoapay.SupportsRecurring = false;
					genoapay.Created = DateTime.UtcNow;
					genoapay.Modified = DateTime.UtcNow;
					genoapay.Description = "Genoapay Payment Method";
					genoapay.Ordering = 99;
					genoapay.ClassName = GetAssemblyNameWithoutVersionAndToken(typeof(GenoapayPaymentGateway));
					genoapay.PaymentImplementationClassName = GetAssemblyNameWithoutVersionAndToken(typeof(OtherPayment));
					paymentTable.PaymentMethod.AddPaymentMethodRow(genoapay);
					// Saving right after each add means a Genoapay row is persisted even if the
					// Latitudepay step later fails.
					PaymentManager.SavePayment(paymentTable);
				}

				var latitudePay = paymentTable.PaymentMethod.FirstOrDefault(p => p.SystemKeyword == GenopayConstants.LatitudepaySystemName);
				if (latitudePay == null)
				{
					latitudePay = paymentTable.PaymentMethod.NewPaymentMethodRow();
					latitudePay.PaymentMethodId = Guid.NewGuid();
					latitudePay.LanguageId = SiteContext.Current.LanguageName;
					latitudePay.SystemKeyword = GenopayConstants.LatitudepaySystemName;
					latitudePay.Name = "Latitudepay";
					latitudePay.IsActive = true;
					latitudePay.IsDefault = false;
					latitudePay.SupportsRecurring = false;
					latitudePay.Created = DateTime.UtcNow;
					latitudePay.Modified = DateTime.UtcNow;
					latitudePay.Description = "Latitude Payment Method";
					latitudePay.Ordering = 99;
					latitudePay.ClassName = GetAssemblyNameWithoutVersionAndToken(typeof(GenoapayPaymentGateway));
					latitudePay.PaymentImplementationClassName = GetAssemblyNameWithoutVersionAndToken(typeof(OtherPayment));
					paymentTable.PaymentMethod.AddPaymentMethodRow(latitudePay);
					// This save passes the same table, which already holds any Genoapay row added
					// above.
					PaymentManager.SavePayment(paymentTable);
				}
			}
		}

		/// <summary>
		/// Builds a name with no version or public key token; for a type Foo.Bar in assembly Baz
		/// this yields "Foo.Bar, Baz".
		/// </summary>
		private string GetAssemblyNameWithoutVersionAndToken(Type type) {
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		/// <summary>
		/// Nothing is undone here, so registered rows stay in the table.
		/// </summary>
		public void Uninitialize(InitializationEngine context)
		{
		}

		#endregion IInitializableModule implementation
	}
}
