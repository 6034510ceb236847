/*
 * Presents a model RectangleInfo for binding, exposing Id and Guid as read-only and Width and
 * Height as editable fields that write straight through to the model and raise change
 * notifications.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EvveTra.Studio.Core.EventAggregator;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.ViewModels
{
    public class RectangleInfoViewModel : InfrastructureViewModel
    {
        public RectangleInfo Model { get; set; }

        /// <summary>
        /// Read-only pass-through; there is no setter and no notification.
        /// </summary>
        public uint Id => Model.Id;

        public Guid Guid => Model.Guid;

        public double Width
        {
            get { return Model.Width; }
            set
            {
                // An exact double comparison skips the notification only for an identical value.
                if (Model.Width == value) return;

                Model.Width = value;

                RaisePropertyChanged(() => Width);
            }
        }

        public double Height
        {
            get { return Model.Height; }
            set
            {
                if (Model.Height == value) return;

                Model.Height = value;

                RaisePropertyChanged(() => Height);
            }
        }

        public RectangleInfoViewModel(RectangleInfo model)
        {
            Model = model;
        }
    }
}
