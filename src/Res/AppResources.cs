// AppResources: the strongly typed access to Res/AppResources.resx, the app's display strings.
// XAML reads the same strings by key through lanreTor.Extensions.TranslateExtension.
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace lanreTor.Res
{
    /// <summary>
    /// Each string property reads its value again on every access, so a change to
    /// CultureInfo.CurrentUICulture shows up on the next read. Only the manager is cached, not the
    /// strings.
    /// </summary>
    public class AppResources
    {
        #region Resource manager
        /// <summary>
        /// Stays null until ResourceManager is first read, then keeps that one instance. The getter
        /// is the only code that assigns it, so every string property shares the same manager.
        /// </summary>
        private static ResourceManager resourceMan;

        /// <summary>
        /// The manager over the embedded lanreTor.Res.AppResources.resources. Keys are looked up
        /// ignoring case, as the XAML spells some of them in lower case (close, settings).
        /// </summary>
        public static ResourceManager ResourceManager
        {
            // The manager is built on first access, so no resource lookup happens until a string
            // is first needed.
            get
            {
                if (resourceMan == null)
                {
                    // The base name must be the manifest name of the embedded .resources file: the
                    // namespace plus the file name without its extension. If AppResources.resx is
                    // renamed or moved, that name changes and the manager finds no resources. The
                    // assembly is taken from this type, so the resources it contains are searched,
                    // along with any satellite assemblies for other cultures beside it.
                    resourceMan = new ResourceManager("lanreTor.Res.AppResources", typeof(AppResources).GetTypeInfo().Assembly) { IgnoreCase = true };
                }
                return resourceMan;
            }
        }
        #endregion

        #region Strings
        /// <summary>
        /// The lookup tries the resource set of CurrentUICulture first, then falls back through the
        /// parent cultures to the neutral resources. For example, under ar-SA it tries ar-SA, then
        /// ar, then the neutral set. Only the string literal decides the key, not the property
        /// name, so the two must be kept in step when a key is renamed.
        /// </summary>
        public static string Account => ResourceManager.GetString("Account", CultureInfo.CurrentUICulture);
        public static string Balance => ResourceManager.GetString("Balance", CultureInfo.CurrentUICulture);
        public static string Code => ResourceManager.GetString("Code", CultureInfo.CurrentUICulture);
        public static string Color => ResourceManager.GetString("Color", CultureInfo.CurrentUICulture);
        public static string Date => ResourceManager.GetString("Date", CultureInfo.CurrentUICulture);
        /// <summary>
        /// The property keeps the key's lower-case spelling, so C# callers must use this exact
        /// name, although the lookup itself would match any casing.
        /// </summary>
        public static string deliverissue => ResourceManager.GetString("deliverissue", CultureInfo.CurrentUICulture);
        public static string Discount => ResourceManager.GetString("Discount", CultureInfo.CurrentUICulture);
        public static string Error => ResourceManager.GetString("Error", CultureInfo.CurrentUICulture);
        public static string FromStock => ResourceManager.GetString("FromStock", CultureInfo.CurrentUICulture);
        public static string Hide => ResourceManager.GetString("Hide", CultureInfo.CurrentUICulture);
        public static string Info => ResourceManager.GetString("Info", CultureInfo.CurrentUICulture);
        public static string Input => ResourceManager.GetString("Input", CultureInfo.CurrentUICulture);
        public static string Item => ResourceManager.GetString("Item", CultureInfo.CurrentUICulture);
        public static string Item_Name => ResourceManager.GetString("Item_Name", CultureInfo.CurrentUICulture);
        public static string Location => ResourceManager.GetString("Location", CultureInfo.CurrentUICulture);
        public static string Name => ResourceManager.GetString("Name", CultureInfo.CurrentUICulture);
        public static string NotDefined => ResourceManager.GetString("NotDefined", CultureInfo.CurrentUICulture);
        public static string Note => ResourceManager.GetString("Note", CultureInfo.CurrentUICulture);
        public static string NotReserved => ResourceManager.GetString("NotReserved", CultureInfo.CurrentUICulture);
        public static string Number => ResourceManager.GetString("Number", CultureInfo.CurrentUICulture);
        public static string Output => ResourceManager.GetString("Output", CultureInfo.CurrentUICulture);
        public static string Price => ResourceManager.GetString("Price", CultureInfo.CurrentUICulture);
        public static string Purchase => ResourceManager.GetString("Purchase", CultureInfo.CurrentUICulture);
        public static string PurchaseOrder => ResourceManager.GetString("PurchaseOrder", CultureInfo.CurrentUICulture);
        public static string Purchasesreturn => ResourceManager.GetString("Purchasesreturn", CultureInfo.CurrentUICulture);
        public static string Qty => ResourceManager.GetString("Qty", CultureInfo.CurrentUICulture);
        public static string Quantity => ResourceManager.GetString("Quantity", CultureInfo.CurrentUICulture);
        public static string Receiveissue => ResourceManager.GetString("Receiveissue", CultureInfo.CurrentUICulture);
        public static string Reserved => ResourceManager.GetString("Reserved", CultureInfo.CurrentUICulture);
        public static string Sale => ResourceManager.GetString("Sale", CultureInfo.CurrentUICulture);
        public static string Sale_Return => ResourceManager.GetString("Sale_Return", CultureInfo.CurrentUICulture);
        public static string SalesOrder => ResourceManager.GetString("SalesOrder", CultureInfo.CurrentUICulture);
        public static string Serial => ResourceManager.GetString("Serial", CultureInfo.CurrentUICulture);
        public static string SessionNotSelected => ResourceManager.GetString("SessionNotSelected", CultureInfo.CurrentUICulture);
        public static string Size => ResourceManager.GetString("Size", CultureInfo.CurrentUICulture);
        public static string Stock => ResourceManager.GetString("Stock", CultureInfo.CurrentUICulture);
        public static string Tax => ResourceManager.GetString("Tax", CultureInfo.CurrentUICulture);
        public static string ToStock => ResourceManager.GetString("ToStock", CultureInfo.CurrentUICulture);
        public static string Total => ResourceManager.GetString("Total", CultureInfo.CurrentUICulture);
        public static string Transfer => ResourceManager.GetString("Transfer", CultureInfo.CurrentUICulture);
        public static string Type => ResourceManager.GetString("Type", CultureInfo.CurrentUICulture);
        public static string UnableToAddMore => ResourceManager.GetString("UnableToAddMore", CultureInfo.CurrentUICulture);
        public static string Unit => ResourceManager.GetString("Unit", CultureInfo.CurrentUICulture);
        public static string Value => ResourceManager.GetString("Value", CultureInfo.CurrentUICulture);
        /// <summary>
        /// If no resource set holds a key, in the current culture or any fallback, its property
        /// returns null rather than throwing.
        /// </summary>
        public static string XCenter => ResourceManager.GetString("XCenter", CultureInfo.CurrentUICulture);
        #endregion
    }
}
