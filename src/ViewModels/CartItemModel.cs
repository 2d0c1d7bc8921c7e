/*
 * Holds one cart line for a garment variant. The descriptive fields are plain properties, while
 * quantity and unit price raise change notifications that also refresh the computed subtotal, so a
 * bound view updates the line total whenever either of them changes.
 */
using System;
using ZalmeTro.Models;

namespace ZalmeTro.ViewModels
{
    public class CartItemModel : ViewModelBase
    {
        public int ArticuloVarianteId { get; set; }
        public string CodigoEstilo { get; set; } = string.Empty;
        public string Descripcion { get; set; } = string.Empty;
        public string Marca { get; set; } = string.Empty;
        public string Talle { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
        public string CodigoBarras { get; set; } = string.Empty;
        public int StockDisponible { get; set; }

        private int _cantidad = 1;
        public int Cantidad
        {
            get => _cantidad;
            // Values below 1 are clamped, so setting 0 or -3 stores 1. Subtotal is re-announced
            // only when SetProperty reports that the stored value actually changed.
            set { if (SetProperty(ref _cantidad, Math.Max(1, value))) OnPropertyChanged(nameof(Subtotal)); }
        }

        private decimal _precioUnitario;
        public decimal PrecioUnitario
        {
            get => _precioUnitario;
            set { if (SetProperty(ref _precioUnitario, value)) OnPropertyChanged(nameof(Subtotal)); }
        }

        public decimal Subtotal => Cantidad * PrecioUnitario;
        public string DetalleVisual => $"{Marca} - Talle: {Talle} | Color: {Color}";
    }
}
