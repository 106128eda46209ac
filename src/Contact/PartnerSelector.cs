using AvalancheX.Data;

namespace VELVITO.Library.BELSADEX.Contact
{
    /// <summary>
    /// Výčty používané při výběru partnera
    /// </summary>
    public sealed class PartnerSelector
    {
        /// <summary>
        /// Selects which rows the company lookup shows; the stored numbers are sent to the
        /// database, so keep them unchanged.
        /// </summary>
        public enum SelectionMode
        {
            /// <summary>
            /// Vypíše pouze se stavem kontakt+partner(cizí), partner(cizí), partner(nový)
            /// </summary>
            NewOnly = 0,

            /// <summary>
            /// Vypíše kromě se stavem (Partner/Přidat jako partnera/Stav z  editace) smysl:
            /// k propojení s externím resources kontakt+partner(cizí), partner(cizí), partner(nový), partner(pouze v nás)
            /// </summary>
            NewHandled = 1,

            /// <summary>
            /// Pracovní, používá se pro zobrazení par existujících
            /// </summary>
            Existing = 2
        }

        /// <summary>
        /// Kind of object being selected; values start at 1, so 0 means none is chosen.
        /// </summary>
        public enum SelectedType
        {
            Company = 1,
            Person = 2,
            Vehicle = 3
        }

        /// <summary>
        /// Derived from the row, not stored: PartnerSelectorCompany.ResultState computes it from
        /// IsNew and IDPartner.
        /// </summary>
        public enum ResultState
        {
            /// <summary>
            /// Defaultní hodnota, kriteria editace nebyla provedena
            /// </summary>
            None = 0,

            /// <summary>
            /// Firma nebyla nalezena, pouze v GPD
            /// </summary>
            ContactExistsOnly = 1,

            /// <summary>
            /// Firma byla nalezena, a existuje v naší databázi
            /// </summary>
            ContactAndPartnerExists = 2
        }
    }
}
