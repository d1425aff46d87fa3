/*
 * Keeps an observable list of category pages, selects the first page once the list is non-empty
 * and nothing is selected, and mirrors whether every page's content is valid into this view
 * model's IsValid. Each category added later gets a listener on its content, so any change of that
 * content's IsValid re-runs the aggregate check. Save asks every page to save, in list order.
 */
#nullable enable
using iSiMAN5.App.Controls;
using iSiMAN5.ViewModels.Base;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace iSiMAN5.ViewModels.DataTemplates
{
    public class CategoriesViewModel : ViewModelBase
    {
        #region Private Members
        private ObservableCollection<Category> _categories = new ObservableCollection<Category>();
        private Category? _selectedCategory;
        #endregion

        #region Constructors
        public CategoriesViewModel()
        {
            Categories.CollectionChanged += (sender, e) =>
            {
                // This check runs on every kind of collection change, so adding three pages to an
                // empty list selects the first of them.
                if (SelectedCategory == null && Categories.Count > 0)
                    SelectedCategory = Categories[0];

                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    foreach (Category category in e.NewItems!)
                    {
                        category.Content.PropertyChanged += (o, args) =>
                        {
                            if (args.PropertyName == nameof(ViewModelBase.IsValid))
                                CheckValidity();
                        };
                    }

                    CheckValidity();
                }
            };
        }
        #endregion

        #region Public Properties
        public ObservableCollection<Category> Categories
        {
            get => _categories;
            private set
            {
                if (Equals(Categories, value))
                    return;

                _categories = value;

                OnPropertyChanged(nameof(Categories));
            }
        }

        public Category? SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (Equals(_selectedCategory, value))
                    return;

                _selectedCategory = value;
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }
        #endregion

        #region Methods
        private void CheckValidity()
        {
            // All is true for an empty list, so zero categories count as valid.
            IsValid = Categories.All(x => x.Content.IsValid);
        }

        public void Save()
        {
            foreach (var category in Categories)
            {
                // Pages without a Save delegate are skipped.
                category.Save?.Invoke();
            }
        }
        #endregion
    }
}
