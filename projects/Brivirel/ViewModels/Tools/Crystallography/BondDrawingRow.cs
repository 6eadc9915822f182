using ReactiveUI;
using System;

namespace Brivirel.ViewModels.Tools.Crystallography
{
    /// <summary>Позиция одного бонда в общем контуре рисования.</summary>
    public sealed class BondDrawingRow : Brivirel.ViewModels.Base.ViewModelBase
    {
        #region OPERATORS

        /// <summary>Создаёт позицию рисования бонда.</summary>
        /// <param name="row">Общий номер позиции в контуре.</param>
        /// <param name="bond">Визуальное представление бонда.</param>
        public BondDrawingRow(int row, BondRow bond)
        {
            // Bond must not be null; Row is not range-checked, so any integer including zero or
            // negative is accepted.
            ArgumentNullException.ThrowIfNull(bond, nameof(bond));
            Row = row;
            Bond = bond;
        }

        #endregion

        /// <summary>Общий номер позиции в контуре.</summary>
        public int Row { get; }

        /// <summary>Визуальное представление бонда.</summary>
        public BondRow Bond { get; }

        /// <summary>Признак того, что бонд нарисован в контуре отображения.</summary>
        public bool IsDrawn
        {
            // New rows start drawn; IsDrawn raises change notification only when the value
            // actually changes, so setting the same value again does not fire PropertyChanged.
            get;
            set => this.RaiseAndSetIfChanged(ref field, value);
        } = true;
    }
}
