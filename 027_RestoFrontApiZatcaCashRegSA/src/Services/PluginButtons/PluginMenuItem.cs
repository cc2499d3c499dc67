namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons
{
    /// <summary>
    /// Represents an item of the plugin menu.
    /// </summary>
    internal class PluginMenuItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginMenuItem"/> class.
        /// </summary>
        /// <param name="id">The id of the menu item.</param>
        /// <param name="name">The name of the menu item.</param>
        public PluginMenuItem(int id, string name)
        {
            // Id selects the action in PluginMenuActionFactory; Name is the text shown in the
            // chooser.
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Gets the id of the menu item.
        /// </summary>
        public int Id { get; }
        /// <summary>
        /// Gets the name of the menu item.
        /// </summary>
        public string Name { get; }
    }
}
