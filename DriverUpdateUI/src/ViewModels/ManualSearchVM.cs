/*
 * Backs a manual driver search built from three cascading choices: a product line, then a product
 * name within that line, then an operating system for that product. The constructor fills the
 * product-line list from the search service. Choosing a line reloads the product names, and
 * choosing a name reloads the OS list, both sorted by Name. SearchCommand runs the search on a
 * background task between the busy, result and failure callbacks the owner supplies, and GoOnline
 * opens a language-dependent download page.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Threading.Tasks;
using DriverUpdateUI.repository;
using WPFLocalizeExtension.Engine;
using System.Windows;
using OperatingSystem = DriverUpdateUI.repository.OperatingSystem;

namespace DriverUpdateUI.ViewModels
{
    public class ManualSearchVM
    {
        /// <summary>
        /// Product lines are fetched synchronously here, so the service call runs during
        /// construction; the product-name and OS lists start empty until a selection is made.
        /// </summary>
        public ManualSearchVM(SearchService manualSearchService, Action showBusy, Action<SearchResult> goToResult, Action showSearchFailed)
        {
            _searchService = manualSearchService;
            _goToResult = goToResult;
            _showSearchFailed = showSearchFailed;
            _showBusy = showBusy;
            OSOptions = new ObservableCollection<OperatingSystem>();
            ProductNameOptions = new ObservableCollection<ProductName>();
            ProductLineOptions = new ObservableCollection<ProductLine>();
            var productLines = manualSearchService.GetProductLineList();
            foreach (var line in productLines)
            {
                ProductLineOptions.Add(line);
            }
        }

        public ObservableCollection<OperatingSystem> OSOptions { get; set; }
        public ObservableCollection<ProductName> ProductNameOptions { get; set; }
        public ObservableCollection<ProductLine> ProductLineOptions { get; set; }
        /// <summary>
        /// Held through the ISearchService interface, although the constructor receives the
        /// concrete SearchService.
        /// </summary>
        private readonly ISearchService _searchService;
        private readonly Action _showBusy;
        readonly Action<SearchResult> _goToResult;
        private readonly Action _showSearchFailed;
        private ProductName _selectedProductName;
        private RelayCommand _searchCommand;
        private ProductLine _selectedProductLine;

        /// <summary>
        /// Plain auto-property with no notification; SearchCommand's can-execute test checks only
        /// that this is non-null.
        /// </summary>
        public OperatingSystem SelectedOS { get; set; }

        public ProductName SelectedProductName
        {
            get
            {
                return _selectedProductName;
            }
            set
            {
                _selectedProductName = value;
                // The OS list is cleared on every change and stays empty for null, so OSes from
                // the previous product disappear; SelectedOS itself is not reset here.
                OSOptions.Clear();
                if (value != null)
                {
                    foreach (var item in _searchService.GetOperatingSystemList(_selectedProductName.Id).OrderBy(x => x.Name))
                    {
                        OSOptions.Add(item);
                    }
                }
            }
        }

        public ProductLine SelectedProductLine
        {
            get
            {
                return _selectedProductLine;
            }
            set
            {
                _selectedProductLine = value;
                // Expects a non-null line, because its Id is read to reload the names. Both lower
                // levels of the cascade are emptied, but SelectedProductName and SelectedOS keep
                // their old values.
                OSOptions.Clear();
                ProductNameOptions.Clear();
                foreach (var item in _searchService.GetProductNameList(_selectedProductLine.Id).OrderBy(x => x.Name))
                {
                    ProductNameOptions.Add(item);
                }
            }
        }

        public ICommand SearchCommand
        {
            get
            {
                // Built lazily on first access and then reused for every later read.
                if (_searchCommand == null)
                {
                    _searchCommand = new RelayCommand(
                        (param) =>
                        {
                            // The busy view is shown before the task starts; the continuation
                            // below is the only path that leaves it.
                            _showBusy.Invoke();
                            // The worker thread reads SelectedProductName, SelectedOS and
                            // SelectedProductLine when the task runs, so all three must be set by
                            // then.
                            Task.Factory.StartNew(() => _searchService.ManualSearch(SelectedProductName.Id, SelectedOS.Id, SelectedOS.Name, SelectedProductLine.Name, SelectedProductName.Name))
                            .ContinueWith(result =>
                            {
                                // The continuation is scheduled on the synchronization context
                                // captured when the command executes. This puts _goToResult on the
                                // UI thread, as long as the command is invoked from that thread.
                                // A search that threw leaves the busy view through _showSearchFailed.
                                if (result.IsFaulted)
                                {
                                    _showSearchFailed();
                                }
                                else
                                {
                                    _goToResult(result.Result);
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                        },
                        (param) => this.SelectedOS != null
                    );

                }
                return _searchCommand;
            }
        }

        private RelayCommand _goOnline;
        public ICommand GoOnline
        {
            get
            {
                if (_goOnline == null)
                {
                    _goOnline = new RelayCommand(
                        (param) =>
                        {
                            // A null or "en" language maps to an empty suffix, and any other value
                            // is appended as is; for example, "de" yields the configured
                            // components URL followed by "de".
                            string strLanguage = Properties.Settings.Default.Language;
                            string language = strLanguage == null || strLanguage.Equals("en", StringComparison.OrdinalIgnoreCase) ? string.Empty : strLanguage;
                            String manualDownloadUrl = Properties.Settings.Default.IntelComponentsUrl + language;
                            Process.Start(manualDownloadUrl);
                        }
                        );
                }

                return _goOnline;
            }
        }
    } 
}
