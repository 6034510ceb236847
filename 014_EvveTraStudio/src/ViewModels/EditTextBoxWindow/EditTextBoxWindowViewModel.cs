/*
 * Backs a dialog that edits a text box's text, font size, bold and italic flags. Given an existing
 * node, it copies that node's values in and writes them back to the node on save. Without one, it
 * starts at the default font size and on save creates a new text box node at the schema designer's
 * insertion point. Edits stay in the view model's fields until SaveTextBox runs, which then raises
 * CloseRequested.
 */
using System;
using System.Windows;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Infrastructure;
using EvveTra.Windows.Core.Commands;
using ICommand = System.Windows.Input.ICommand;
namespace EvveTra.Studio.ViewModels.EditTextBoxWindow;

public class EditTextBoxWindowViewModel : InfrastructureViewModel
{
  public SchemaDesignerViewModel SchemaDesigner { get; private set; }

  /// <summary>
  /// Null when creating a new text box; its presence decides which branch SaveTextBox takes.
  /// </summary>
  private readonly TextBoxNodeViewModel _originalTextBoxNodeViewModel;

  private string _textBoxText;
  public string TextBoxText
  {
    get
    {
      return _textBoxText;
    }

    set
    {
      if (_textBoxText == value)
      {
        return;
      }

      _textBoxText = value;
      // Only HasTextBoxText is announced here, so bindings that depend on whether any text exists
      // re-read it.
      RaisePropertyChanged(nameof(HasTextBoxText));
    }
  }

  /// <summary>
  /// False for both null and empty text.
  /// </summary>
  public bool HasTextBoxText => !string.IsNullOrEmpty(_textBoxText);

  private const double DefaultFontSize = 2.0;
  private const double MinFontSize = 0.9;

  private bool _isItalic;
  private bool _isBold;
  private double _fontSize;

  public bool IsItalic
  {
    get => _isItalic;
    set
    {
      if (_isItalic == value)
      {
        return;
      }

      _isItalic = value;
      RaisePropertyChanged(() => IsItalic);
    }
  }

  public bool IsBold
  {
    get => _isBold;
    set
    {
      if (_isBold == value)
      {
        return;
      }

      _isBold = value;
      RaisePropertyChanged(() => IsBold);
    }
  }

  /// <summary>
  /// Values below MinFontSize are raised to it: 0.5 is stored as 0.9.
  /// </summary>
  public double FontSize
  {
    get => _fontSize;
    set
    {
      if (_fontSize == value)
      {
        return;
      }

      if (value < MinFontSize)
      {
        value = MinFontSize;
      }

      _fontSize = value;
      RaisePropertyChanged(() => FontSize);
    }
  }

  /// <summary>
  /// A new array is built on each access; its smallest entry equals MinFontSize.
  /// </summary>
  public double[] FontSizes => new[]
  {
    0.9,
    1,
    1.5,
    2,
    2.5,
    3,
    3.5,
    4,
    4.5,
    5,
    6,
    7,
    8,
    9,
    10,
    12,
    14,
    16,
    18,
    20,
    24,
    28,
    30,
    38,
    40
  };

  private RelayCommand _toggleBoldCommand;
  /// <summary>
  /// The can-execute delegate always returns true, so the command is never disabled.
  /// </summary>
  public ICommand ToggleBoldCommand => _toggleBoldCommand ?? (_toggleBoldCommand = new RelayCommand(ToggleBoldDisplay, () => true));

  public void ToggleBoldDisplay()
  {
    IsBold = !IsBold;
  }

  private RelayCommand _toggleItalicCommand;
  public ICommand ToggleItalicCommand => _toggleItalicCommand ?? (_toggleItalicCommand = new RelayCommand(ToggleItalicDisplay, () => true));

  public void ToggleItalicDisplay()
  {
    IsItalic = !IsItalic;
  }

  private RelayCommand _saveTextBoxCommand;
  public ICommand SaveTextBoxCommand => _saveTextBoxCommand ?? (_saveTextBoxCommand = new RelayCommand(SaveTextBox));

  /// <summary>
  /// Values from an existing node go through the property setters, so a stored font size below 0.9
  /// comes in as 0.9.
  /// </summary>
  public EditTextBoxWindowViewModel(SchemaDesignerViewModel schemaDesigner, TextBoxNodeViewModel oldTextBoxNode)
  {
    SchemaDesigner = schemaDesigner;

    // With a null node the font size takes the default of 2.0 and the other fields keep their
    // defaults.
    if (oldTextBoxNode == null)
    {
      _fontSize = DefaultFontSize;
      return;
    }

    _originalTextBoxNodeViewModel = oldTextBoxNode;

    TextBoxText = oldTextBoxNode.Text;
    FontSize = oldTextBoxNode.FontSize;
    IsItalic = oldTextBoxNode.IsItalic;
    IsBold = oldTextBoxNode.IsBold;
  }
  /// <summary>
  /// Equivalent to passing a null node to the other constructor: default font size, no node to
  /// update.
  /// </summary>
  public EditTextBoxWindowViewModel(SchemaDesignerViewModel schemaDesignerViewModel)
  {
    SchemaDesigner = schemaDesignerViewModel;
    _fontSize = DefaultFontSize;
  }

  #region Save Methods
  public event Action CloseRequested;
  /// <summary>
  /// CloseRequested is raised on both branches, including when a new node could not be added
  /// because there was no insertion point.
  /// </summary>
  public void SaveTextBox()
  {
    if (_originalTextBoxNodeViewModel == null)
    {
      AddNewTextBoxNode();
    }
    else
    {
      UpdateTextBoxNode();
    }

    CloseRequested?.Invoke();
  }

  #region Update Node
  /// <summary>
  /// Writes straight onto the existing node view model rather than going through a command.
  /// </summary>
  private void UpdateTextBoxNode()
  {
    _originalTextBoxNodeViewModel.Text = _textBoxText;
    _originalTextBoxNodeViewModel.IsItalic = _isItalic;
    _originalTextBoxNodeViewModel.IsBold = _isBold;
    _originalTextBoxNodeViewModel.FontSize = _fontSize;
  }
  #endregion

  #region Add Node
  /// <summary>
  /// With no insertion point set, nothing is added.
  /// </summary>
  private void AddNewTextBoxNode() 
  {
    if (!SchemaDesigner.NodeInsertionPoint.HasValue)
    {
      return;
    }

    var info = CreateNewTextBoxInfo();
    var node = CreateTextBoxNode(info, SchemaDesigner.NodeInsertionPoint.Value);

    SchemaDesigner.AddTextBoxNodeToSchema(node);
  }

  /// <summary>
  /// The model takes the dialog's current field values directly, so the font size is already
  /// clamped.
  /// </summary>
  private TextBoxInfoViewModel CreateNewTextBoxInfo()
  {
    return new TextBoxInfoViewModel(new Model.TextBoxInfo
    {
      Text = _textBoxText,
      FontSize = _fontSize,
      IsItalic = _isItalic,
      IsBold = _isBold
    });
  }

  private TextBoxNodeViewModel CreateTextBoxNode(TextBoxInfoViewModel info, Point position)
  {
    return Command(new CreateTextBoxNodeCommand
    {
      TextBoxInfo = info,
      SchemaDesigner = SchemaDesigner,
      Position = position,
    });
  }
  #endregion

  #endregion
}
