using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace dravevio.Windows.ViewModels
{
    /// <summary>
    /// A view model over a model: the model's property changes are raised again as its own, so a
    /// view model property that wraps a model property of the same name notifies with it.
    /// </summary>
    public abstract class ForwardPropertyChangesViewModelBase<T> : ObservableObject where T : INotifyPropertyChanged
    {
        protected T Model { get; }

        protected ForwardPropertyChangesViewModelBase(T model)
        {
            Model = model;
            Model.PropertyChanged += (sender, e) => OnPropertyChanged(e);
        }
    }
}
