/*
 * Builds a fixed palette of named colors and preselects the one matching the stroke of the
 * connection selected in the schema designer. The constructor fills the palette through AddColor,
 * which parses each hex or named color into a solid brush. If the designer's current selection is
 * not a connection, SelectedConnection and SelectedColorSample keep their default values.
 */
using EvveTra.Studio.Infrastructure;
using System;
using System.Windows.Media;

namespace EvveTra.Studio.ViewModels.SetColorWindowViewModel;

using System.Collections.Generic;
using System.Linq;

public class SetColorWindowViewModel : InfrastructureViewModel
{
    private readonly List<ColorSample> _colors = new List<ColorSample>();

    public SetColorWindowViewModel(SchemaDesignerViewModel schemaDesigner)
    {
        this.SchemaDesigner = schemaDesigner;

        this.AddColor(this._colors, "Black", "#000000");
        this.AddColor(this._colors, "Dark purple", "#7030A0");
        this.AddColor(this._colors, "Violet", "#F600FF");
        this.AddColor(this._colors, "Blue", "#0000FF");
        this.AddColor(this._colors, "Light blue", "#00B0F0");
        this.AddColor(this._colors, "Orange", "#FF6A00");
        this.AddColor(this._colors, "Green", "#008000");
        this.AddColor(this._colors, "Red", "#FF0000");
        this.AddColor(this._colors, "Brown", "#A52A2A");

        if (this.SchemaDesigner.SelectedItem is ConnectionViewModel connection)
        {
            this.SelectedConnection = connection;
            // HexCode holds the parsed brush's own string form rather than the literal passed in,
            // so a sample matches only when the stroke's string form equals that brush string. If
            // no sample matches, the result is null.
            this.SelectedColorSample = this._colors.FirstOrDefault(c => c.HexCode == this.SelectedConnection.Stroke.ToString())!;
        }
    }

    /// <summary>
    /// The parent schema designer.
    /// </summary>
    public SchemaDesignerViewModel SchemaDesigner 
    {
        get;
        private set;
    }

    /// <summary>
    /// List of all available colors.
    /// </summary>
    public IEnumerable<ColorSample> Colors => this._colors;

    /// <summary>
    /// The color being set for the current connection.
    /// </summary>
    public ColorSample SelectedColorSample { get; set; } = null!;
    
    /// <summary>
    /// Hex code of the current selected color.
    /// </summary>
    public string SelectedColor { get; set; } = null!;

    /// <summary>
    /// The connection being set.
    /// </summary>
    public ConnectionViewModel SelectedConnection { get; set; } = null!;

    /// <summary>
    /// A null hex code makes the color name itself the value to parse as a named color. Otherwise a
    /// missing "#" is added, so "7030A0" becomes "#7030A0". Only results that are solid brushes are
    /// added to the list.
    /// </summary>
    void AddColor(ICollection<ColorSample> colors, string colorName, string? colorHex = null)
    {
        if (colorHex == null)
        {
            if (new BrushConverter().ConvertFromString(colorName) is SolidColorBrush color)
            {
                colors.Add(new ColorSample(colorName, color.ToString(), color));
            }
        }
        else
        {
            if(!colorHex.StartsWith("#"))
            {
                colorHex = "#" + colorHex;
            }
            
            if(new BrushConverter().ConvertFrom(colorHex) is SolidColorBrush color)
            {
                colors.Add(new ColorSample(colorName, color.ToString(), color));
            }
        }
    }
}

public class ColorSample
{
    public ColorSample(string name, string hexCode, SolidColorBrush colorBrush)
    {
        Name = name;
        HexCode = hexCode;
        ColorBrush = colorBrush;
    }

    public string Name { get; set; }
    public string HexCode { get; set; }

    public Brush ColorBrush { get; set; }
}
