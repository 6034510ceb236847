/*
 * Exposes a TextBoxInfo model to the view. Id and Guid are read-only pass-throughs. Text,
 * IsItalic, IsBold and FontSize write to the model and raise a change only when the new value
 * differs, using the expression form of RaisePropertyChanged.
 */
using System;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public class TextBoxInfoViewModel : InfrastructureViewModel
    {
        /// <summary>
        /// The setter is public, but replacing the model raises no change for any property, so
        /// bound views keep showing the old values until something else refreshes them.
        /// </summary>
        public TextBoxInfo Model { get; set; }

        public uint Id
        {
            get
            {
                // Id and Guid have no setters here, so they cannot be changed through this view
                // model.
                return Model.Id;
            }
        }

        public Guid Guid
        {
            get
            {
                return Model.Guid;
            }
        }

        public string Text
        {
            get
            {
                return Model.Text;
            }
            set
            {
                if (Model.Text == value)
                {
                    return;
                }

                Model.Text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public bool IsItalic
        {
            get
            {
                return Model.IsItalic;
            }
            set
            {
                if(Model.IsItalic == value)
                {
                    return;
                }

                Model.IsItalic = value;
                RaisePropertyChanged(() => IsItalic);
            }
        }

        public bool IsBold
        {
            get
            {
                return Model.IsBold;
            }
            set
            {
                if(Model.IsBold == value)
                {
                    return;
                }

                Model.IsBold = value;
                RaisePropertyChanged(() => IsBold);
            }
        }

        public double FontSize
        {
            get
            {
                return Model.FontSize;
            }
            set
            {
                // FontSize is a double and is compared exactly, so only a bit-for-bit equal value
                // skips the update.
                if(Model.FontSize == value)
                {
                    return;
                }

                Model.FontSize = value;
                RaisePropertyChanged(() => FontSize);
            }
        }

        public TextBoxInfoViewModel(TextBoxInfo model)
        {
            Model = model;
        }
    }
}
