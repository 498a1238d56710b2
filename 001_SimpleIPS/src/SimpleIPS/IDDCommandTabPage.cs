using TIPSSystem.DynamicData;

namespace SimpleIPS
{
    /// <summary>
    /// A tab page that holds one dynamic-data command.
    /// </summary>
    public interface IDDCommandTabPage
    {
        IddCommand DDCommand { get; }

        /// <summary>
        /// True when the command carries data entered in the DynamicDataForm.
        /// </summary>
        bool DataBuilderEnabled { get; set; }
    }
}
