using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Extensions;

namespace Graph3D.ViewModels
{
    /// <summary>
    /// The stored graphs and the command that opens the selected one in the game.
    /// </summary>
    public class OpenViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The stored graphs ship with the app, beside its assembly.
        /// </summary>
        private static readonly string StoreFile = Path.Combine(AppContext.BaseDirectory, "Content", "StoredGraphs.xml");

        private IEnumerable<StoreItem> storeItems;
        private int? selectedIndex;

        #endregion

        #region Constructors

        public OpenViewModel()
        {
            using (var stream = File.OpenRead(StoreFile))
            {
                this.storeItems = (List<StoreItem>)new XmlSerializer(typeof(List<StoreItem>)).Deserialize(stream);
            }

            this.Open = new RelayCommand(this.OpenSelected);
        }

        #endregion

        #region Properties

        public IEnumerable<StoreItem> StoreItems
        {
            get { return this.storeItems; }
            set { this.Set(ref this.storeItems, value); }
        }

        public int? SelectedIndex
        {
            get { return this.selectedIndex; }
            set
            {
                if (this.Set(ref this.selectedIndex, value))
                {
                    ViewModelLocator.Feedback?.SelectionChanged();
                }
            }
        }

        public RelayCommand Open { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the stored formula here, so that one that cannot be read changes nothing; the
        /// game takes the type, the measurement and the rebuilt formula in its next update.
        /// </summary>
        private void OpenSelected()
        {
            var item = this.storeItems.ElementAt(this.selectedIndex.Value);
            IExpression exp;
            try
            {
                exp = new Parser().Parse(item.ExpressionF.Text);
            }
            catch (Exception)
            {
                ViewModelLocator.Feedback?.Error();
                return;
            }

            var game = Graph3DGame.Current;
            game.Invoke(() =>
            {
                game.Mode = item.Type;
                game.Measurement = item.Measurement;
                game.Root = new TextExpression(exp);
                game.Plot();
            });
            ViewModelLocator.Feedback?.Success();
        }

        #endregion
    }
}
