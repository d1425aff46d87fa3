/*
 * Builds a tree of query categories for one project and returns the chosen category as the dialog
 * result. Init reads the distinct category strings of the project's queries and splits each on '/'
 * into a path. It merges the paths into a tree, reusing the node with the same name at each level.
 * Ok closes with the selected category as Data, and is allowed only once a category is selected.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using NaturalSort.Extension;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Dto;
using iSiMAN5.App.Model.Queries;
using iSiMAN5.Data.Databases;
using iSiMAN5.Data.Models;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Collections;

namespace iSiMAN5.ViewModels.Global.Queries
{
    class CategoryChooserViewModel : DialogViewModelBase
    {
        private static readonly IComparer<string> _comparer = StringComparer.CurrentCulture.WithNaturalSort();

        private readonly ProjectDto _project;
    
        public CategoryChooserViewModel(IDatabase database, ProjectDto project) : base(database)
        {
            LocalizationHelper.Localize<CategoryChooserViewModel>(this, "SelectCategory", nameof(Title));
            _project = project;
        }
    
        private SortedObservableCollection<Category> _categories;
        public SortedObservableCollection<Category> Categories
        {
            get => _categories;
            set
            {
                if (Equals(Categories, value)) 
                    return;
                _categories = value;

                OnPropertyChanged(nameof(Categories));
            }
        }

        private Category _selectedCategory;
        public Category SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                if (Equals(SelectedCategory, value))
                    return;
                _selectedCategory = value;

                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged(nameof(SelectedCategory));
            }
        }

        public void Ok()
        {
            if (CanOk)
            {
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok, Data = SelectedCategory });
            }
        }

        public bool CanOk => SelectedCategory != null;

        public async void Init()
        {
            try
            {
                Loading = true;
                // Top-level categories are kept sorted by name using current culture and natural
                // sort.
                var categories = new SortedObservableCollection<Category>(100, Comparer<Category>.Create((x, y) => _comparer.Compare(x.Name, y.Name)));

                using (var repo = GetRepository())
                {
                    await Task.Run(async () =>
                    {
                        // A null project gives a null Guid, which is then compared with each
                        // query's ProjectGuid.
                        var projectGuid = _project?.Guid;

                        // Distinct means each full path string is handled once; shared prefixes
                        // are merged by the name lookups below.
                        foreach (var categoryString in await repo.GetQueryable<Query>().Where(x => x.ProjectGuid == projectGuid).Select(x => x.Category)
                                     .Distinct().ToListAsync())
                        {
                            // Example: "Sales/East" and "Sales/West" give one top-level Sales node
                            // with the children East and West.
                            var elements = categoryString.Split(new [] { '/' });

                            Category category = null;

                            // category holds the node for the previous segment; while it is null,
                            // the segment is looked up in and added to the top level.
                            foreach (var categoryName in elements)
                            {
                                Category current;

                                if (category != null)
                                {
                                    // Names match with string ==, which is case-sensitive, so
                                    // "Sales" and "sales" become separate nodes.
                                    current = category.ChildItems.Where(x => x.Name == categoryName).FirstOrDefault();
                                }
                                else
                                {
                                    current = categories.Where(x => x.Name == categoryName).FirstOrDefault();
                                }

                                if (current == null)
                                {
                                    current = new Category { Name = categoryName };

                                    if (category != null)
                                    {
                                        category.AddChild(current);
                                    }
                                    else
                                    {
                                        categories.Add(current);
                                    }
                                }

                                category = current;
                            }
                        }
                    });
                }

                // Categories is replaced only after the whole tree is built and the repository is
                // disposed; on an error it keeps its previous value.
                Categories = categories;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                Loading = false;
            }
        }
    }
}
