/*
 * Fills label templates stored in resources with order data and passes each filled template to the
 * base class's SendToPrint. Two kinds of label are supported. Each kind has a sync and an async
 * public method, which differ only in how the data is loaded, and both hand the data to a private
 * overload that does the formatting. Every @Name@ placeholder in the template is replaced with a
 * value formatted under a fixed cs-CZ culture.
 */
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using BRATEREX.Library.BELSADEX.Properties;
using VELVITO.Library.BELSADEX.Sale;

namespace VELVITO.Library.BELSADEX.Components
{
    public sealed class TcpPrint : BRATEREX.Library.Components.TcpPrint
    {
        #region Constructors

        /// <summary>
        /// The host name and port are only passed on to the base class.
        /// </summary>
        public TcpPrint(string hostname, int port) : base(hostname, port)
        {
        }

        #endregion

        public void PrintOrderOutFlowStoreExternalLabel(
            int idDoc = int.MinValue,
            int[] idStoreDescriptorList = null,
            string mode = null)
        {
            // The default arguments are forwarded unchanged, so the collection's Get decides how
            // int.MinValue and a null list are treated.
            var labels = OrderOutFlowStoreExternalLabelCollection.Get(idDoc, idStoreDescriptorList);
            PrintOrderOutFlowStoreExternalLabel(labels, mode);
        }

        public async Task PrintOrderOutFlowStoreExternalLabelAsync(
            int idDoc = int.MinValue,
            int[] idStoreDescriptorList = null,
            string mode = null)
        {
            var labels = await OrderOutFlowStoreExternalLabelCollection
                .GetAsync(idDoc, idStoreDescriptorList);
            PrintOrderOutFlowStoreExternalLabel(labels, mode);
        }

        /// <summary>
        /// An empty collection sends nothing, and every item sends exactly one label.
        /// </summary>
        private void PrintOrderOutFlowStoreExternalLabel(
            OrderOutFlowStoreExternalLabelCollection labels,
            string mode)
        {
            // A fixed culture keeps dates and numbers the same whatever the current thread culture
            // is, for example a decimal comma in "4,5".
            var cultureInfo = new CultureInfo("cs-CZ");
            var template = string.Empty;
            // The comparison is exact and case-sensitive, so null, "size10" or any other value
            // selects the default template.
            if (mode == "Size10")
            {
                template = Resources.OrderOutFlowStoreExternalLabel_Size10;
            }
            else
            {
                template = Resources.OrderOutFlowStoreExternalLabel;
            }

            // The sort sets the print order: by document number, then contact location code, then
            // dimension.
            foreach (var labelData in labels
                .OrderBy(p => p.DocNumber)
                .ThenBy(p => p.ContactLocationCode)
                .ThenBy(p => p.PneuDimension))
            {
                var storeDate = labelData.StoreDate.ToString("d", cultureInfo);
                var qrText = $"{labelData.SPZ} {labelData.DocNumber}";
                // decimal.MinValue marks a missing depth and prints as empty; otherwise "N1" gives
                // one decimal, so 4.5 becomes "4,5".
                var treadDepth = labelData.TreadDepth == decimal.MinValue
                    ? string.Empty
                    : labelData.TreadDepth.ToString("N1", cultureInfo);
                // With DiscTypeName "Alu" and a cover this gives "Alu + Poklice", with an empty
                // name and a cover "Poklice", and with no cover just the name; a null name and no
                // cover yields "".
                var discDescription = labelData.DiscTypeName
                    + ((labelData.HasWheelCover && !string.IsNullOrWhiteSpace(labelData.DiscTypeName)) ? " + " : string.Empty)
                    + (labelData.HasWheelCover ? "Poklice" : string.Empty);
                // StringBuilder.Replace replaces every occurrence and is case-sensitive; a null
                // value removes the placeholder.
                var svg = new StringBuilder(template)
                    .Replace("@SPZ@", labelData.SPZ)
                    .Replace("@Amount@", labelData.FlowStoreExternalCount.ToString("N0", cultureInfo))
                    .Replace("@StoreDate@", storeDate)
                    .Replace("@DocNumber@", labelData.DocNumber)
                    .Replace("@VehicleOwnerName@", labelData.VehicleOwnerName)
                    .Replace("@QRText@", qrText)
                    .Replace("@PneuDimension@", labelData.PneuDimension)
                    .Replace("@TreadDepth@", treadDepth)
                    .Replace("@PneuBrandModel@", labelData.PneuBrandModel)
                    .Replace("@DiscDescription@", discDescription)
                    .Replace("@ContactLocationCode@", labelData.ContactLocationCode);
                // Season codes other than these three leave @SeasonTypeIco@ in the output
                // untouched.
                switch (labelData.SeasonCode)
                {
                    case "LL":
                        svg.Replace("@SeasonTypeIco@", Resources.SunIco);
                        break;
                    case "Z":
                        svg.Replace("@SeasonTypeIco@", Resources.SnowflakeIco);
                        break;
                    case "LC":
                        svg.Replace("@SeasonTypeIco@", Resources.SnowSunIco);
                        break;
                }

                SendToPrint(svg.ToString());
            }
        }


        public void PrintOrderOutLabel(int idDoc)
        {
            var labelData = OrderOutLabel.Get(idDoc);
            PrintOrderOutLabel(labelData);
        }

        public async Task PrintOrderOutLabelAsync(int idDoc)
        {
            var labelData = await OrderOutLabel.GetAsync(idDoc);
            PrintOrderOutLabel(labelData);
        }

        private void PrintOrderOutLabel(OrderOutLabel labelData)
        {
            var cultureInfo = new CultureInfo("cs-CZ");
            var template = Resources.OrderOutLabel;
            // "d" gives the short date and "g" the short date plus short time for cs-CZ.
            var docDate = labelData.DocDate.ToString("d", cultureInfo);
            var workPlanDateTime = labelData.WorkPlanDateTime.ToString("g", cultureInfo);
            // This code uses a hyphen, while the store label's QR text uses a space.
            var qrText = $"{labelData.SPZ}-{labelData.OrderOutNumber}";
            var svg = new StringBuilder(template)
                .Replace("@SPZ@", labelData.SPZ)
                .Replace("@DocDate@", docDate)
                .Replace("@OrderOutNum@", labelData.OrderOutNumber)
                .Replace("@WorkPlanDateTime@", workPlanDateTime)
                .Replace("@CustomerName@", labelData.CustomerName)
                .Replace("@CustomerPhone@", labelData.CustomerPhone)
                .Replace("@CustomerEmail@", labelData.CustomerEmail)
                .Replace("@QrText@", qrText)
                .Replace("@DocNote@", labelData.DocNote)
                .Replace("@WorkSourceName@", labelData.WorkSourceName)
                .ToString();
            SendToPrint(svg);
        }
    }
}
