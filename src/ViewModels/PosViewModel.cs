/*
 * Drives the point-of-sale screen: text typed in the search box queries active article variants,
 * picked variants become cart lines, and the cart feeds the computed subtotal, discount, total and
 * change. Those totals are read-only properties computed when read, so every cart or discount
 * change must raise their notifications through CalcularTotales. Commands bound from the view
 * adjust lines, set a discount percentage or build up the received amount, and every payment ends
 * in CompletarVenta. That method checks the cart, the cash and the stock, opens a cash session if
 * none is open, and stores the sale with its lines, stock changes, customer balance and session
 * totals. It then prints the ticket and resets the cart, and each database access opens its own
 * short-lived AppDbContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using ZalmeTro.Data;
using ZalmeTro.Models;
using ZalmeTro.Services;

namespace ZalmeTro.ViewModels;

public class PosViewModel : ViewModelBase
{
    /// <summary>
    /// Supplies the current user for sales and sessions, and receives the open-cash flag when a
    /// sale has to open a session.
    /// </summary>
    private readonly MainViewModel _main;

    private string _busquedaTexto = string.Empty;
    public string BusquedaTexto
    {
        get => _busquedaTexto;
        set
        {
            // The search runs only when the text really changes, so each keystroke queries the
            // database once.
            if (SetProperty(ref _busquedaTexto, value))
            {
                BuscarPrendas();
            }
        }
    }

    /// <summary>
    /// Nothing observes SugerenciasVariantes directly, so every method that fills or clears it
    /// raises this property by hand.
    /// </summary>
    public bool TieneSugerencias => SugerenciasVariantes.Count > 0;

    /// <summary>
    /// Totals are not recalculated when this collection changes by itself; every add, remove or
    /// quantity change is followed by CalcularTotales.
    /// </summary>
    public ObservableCollection<CartItemModel> Carrito { get; } = new();
    public ObservableCollection<ArticuloVariante> SugerenciasVariantes { get; } = new();

    private decimal _descuentoPorcentaje;
    public decimal DescuentoPorcentaje
    {
        get => _descuentoPorcentaje;
        set
        {
            // A new percentage re-raises all four totals, since DescuentoMonto, Total and Vuelto
            // all depend on it.
            if (SetProperty(ref _descuentoPorcentaje, value))
            {
                CalcularTotales();
            }
        }
    }

    private decimal _montoRecibido;
    public decimal MontoRecibido
    {
        get => _montoRecibido;
        set
        {
            // Only the change depends on the received amount, so only Vuelto is re-raised here.
            if (SetProperty(ref _montoRecibido, value))
            {
                OnPropertyChanged(nameof(Vuelto));
            }
        }
    }

    public ObservableCollection<Cliente> ListaClientes { get; } = new();

    private Cliente? _clienteSeleccionado;
    public Cliente? ClienteSeleccionado
    {
        get => _clienteSeleccionado;
        set => SetProperty(ref _clienteSeleccionado, value);
    }

    /// <summary>
    /// Totals are derived on every read; with two lines of subtotal 10000 and 5000, Subtotal is
    /// 15000.
    /// </summary>
    public decimal Subtotal => Carrito.Sum(c => c.Subtotal);
    /// <summary>
    /// The percentage is applied to the whole ticket; 15000 at 20 percent gives 3000.
    /// </summary>
    public decimal DescuentoMonto => Subtotal * DescuentoPorcentaje / 100m;
    /// <summary>
    /// The floor at 0 means a percentage above 100 gives a total of 0 instead of a negative one;
    /// 15000 minus 3000 gives 12000.
    /// </summary>
    public decimal Total => Math.Max(0, Subtotal - DescuentoMonto);
    /// <summary>
    /// Receiving 13000 against a total of 12000 gives 1000 of change, and receiving less than the
    /// total gives 0.
    /// </summary>
    public decimal Vuelto => Math.Max(0, MontoRecibido - Total);

    public ICommand AgregarPorCodigoCommand { get; }
    public ICommand IncrementarItemCommand { get; }
    public ICommand DecrementarItemCommand { get; }
    public ICommand EliminarItemCommand { get; }
    public ICommand VaciarCarritoCommand { get; }
    public ICommand CobrarEfectivoRapidoCommand { get; }
    public ICommand CobrarModalCommand { get; }
    public ICommand BilleteRapidoCommand { get; }
    public ICommand PagarExactoCommand { get; }
    public ICommand AplicarDescuentoCommand { get; }
    public ICommand AplicarPromo2x1Command { get; }
    public ICommand AplicarPromo3x2Command { get; }
    public ICommand AplicarPromoSegunda50Command { get; }
    public ICommand LimpiarDescuentosCommand { get; }

    public PosViewModel(MainViewModel main)
    {
        _main = main;

        AgregarPorCodigoCommand = new RelayCommand(ProcesarEntradaCodigo);

        // Raises the quantity without comparing it to StockDisponible; stock is only checked when
        // the sale is completed.
        IncrementarItemCommand = new RelayCommand(p =>
        {
            if (p is CartItemModel item)
            {
                item.Cantidad++;
                CalcularTotales();
            }
        });

        // Stops at 1, so a line can reach zero only by being removed with EliminarItemCommand.
        DecrementarItemCommand = new RelayCommand(p =>
        {
            if (p is CartItemModel item && item.Cantidad > 1)
            {
                item.Cantidad--;
                CalcularTotales();
            }
        });

        EliminarItemCommand = new RelayCommand(p =>
        {
            if (p is CartItemModel item)
            {
                Carrito.Remove(item);
                CalcularTotales();
            }
        });

        VaciarCarritoCommand = new RelayCommand(() =>
        {
            Carrito.Clear();
            CalcularTotales();
        });

        // With no amount received, the total itself is passed, so the cash check in CompletarVenta
        // passes and the stored change is 0.
        CobrarEfectivoRapidoCommand = new RelayCommand(() =>
        {
            CompletarVenta("Efectivo", MontoRecibido > 0 ? MontoRecibido : Total);
        });

        // The view's parameter is parsed as text with the current culture; anything that does not
        // parse leaves the discount unchanged.
        AplicarDescuentoCommand = new RelayCommand(p =>
        {
            if (p is null) return;
            if (decimal.TryParse(p.ToString(), out var val))
            {
                DescuentoPorcentaje = val;
            }
        });

        // Two-for-one is modelled as a flat 50 percent off the whole ticket once the cart holds at
        // least 2 units in total, counting units across all lines.
        AplicarPromo2x1Command = new RelayCommand(() =>
        {
            var total = Carrito.Sum(c => c.Cantidad);
            if (total >= 2)
            {
                DescuentoPorcentaje = 50m;
                System.Windows.MessageBox.Show("✓ Promoción 2x1 aplicada al ticket.", "Promoción 2x1", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Agregue al menos 2 prendas al ticket para aplicar la promo 2x1.", "Aviso", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        });

        // Three-for-two is modelled as 33.33 percent off the whole ticket; a subtotal of 30000
        // gives a discount of 9999 and a total of 20001.
        AplicarPromo3x2Command = new RelayCommand(() =>
        {
            var total = Carrito.Sum(c => c.Cantidad);
            if (total >= 3)
            {
                DescuentoPorcentaje = 33.33m;
                System.Windows.MessageBox.Show("✓ Promoción 3x2 aplicada (Lleva 3 Paga 2).", "Promoción 3x2", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Agregue al menos 3 prendas para aplicar la promo 3x2.", "Aviso", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        });

        // Second unit at half price is modelled as 25 percent off the whole ticket; two items of
        // 10000 give 20000 minus 5000, so 15000.
        AplicarPromoSegunda50Command = new RelayCommand(() =>
        {
            var total = Carrito.Sum(c => c.Cantidad);
            if (total >= 2)
            {
                DescuentoPorcentaje = 25m;
                System.Windows.MessageBox.Show("✓ 2da unidad al 50% aplicada.", "Promo 2da al 50%", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                System.Windows.MessageBox.Show("Agregue al menos 2 prendas para aplicar 2da al 50%.", "Aviso", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        });

        LimpiarDescuentosCommand = new RelayCommand(() =>
        {
            DescuentoPorcentaje = 0;
        });

        // Sets the received amount to the current total, so Vuelto becomes 0.
        PagarExactoCommand = new RelayCommand(() =>
        {
            MontoRecibido = Total;
        });

        // Bills add up rather than replace the amount; pressing 1000 and then 500 gives 1500
        // received.
        BilleteRapidoCommand = new RelayCommand(p =>
        {
            if (p is null) return;
            if (decimal.TryParse(p.ToString(), out var billete))
            {
                MontoRecibido += billete;
            }
        });

        // Customers are loaded once when the screen model is built; later changes need another
        // call to CargarClientes.
        CargarClientes();
    }

    /// <summary>
    /// Reloads customers ordered by full name and selects the first one; any error is shown and the
    /// method returns without rethrowing.
    /// </summary>
    public void CargarClientes()
    {
        try
        {
            using var db = new AppDbContext();
            var clientes = db.Clientes.OrderBy(c => c.NombreCompleto).ToList();
            // The list is cleared only after the query succeeds, so a failed load keeps the
            // earlier list.
            ListaClientes.Clear();
            foreach (var c in clientes) ListaClientes.Add(c);
            
            // Select default customer if exists
            ClienteSeleccionado = ListaClientes.FirstOrDefault();
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Error al cargar clientes: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Fills SugerenciasVariantes with at most 25 active variants that match the search text, or
    /// clears it when the text is too short.
    /// </summary>
    public void BuscarPrendas()
    {
        // The length is checked before trimming, so text such as one letter followed by a space
        // still runs a search with the single letter.
        if (string.IsNullOrWhiteSpace(BusquedaTexto) || BusquedaTexto.Length < 2)
        {
            SugerenciasVariantes.Clear();
            OnPropertyChanged(nameof(TieneSugerencias));
            return;
        }

        try
        {
            using var db = new AppDbContext();
            var txt = BusquedaTexto.ToLower().Trim();

            // A variant matches on an equal barcode, an equal size, or text contained in its SKU,
            // article description, style code or colour; brand and category are loaded for the
            // suggestion list.
            var resultados = db.ArticuloVariantes
                .Include(v => v.Articulo).ThenInclude(a => a.Marca)
                .Include(v => v.Articulo).ThenInclude(a => a.Categoria)
                .Where(v => v.Activo && (
                    v.CodigoBarras == txt ||
                    v.SKU.ToLower().Contains(txt) ||
                    (v.Articulo != null && v.Articulo.Descripcion.ToLower().Contains(txt)) ||
                    (v.Articulo != null && v.Articulo.CodigoEstilo.ToLower().Contains(txt)) ||
                    v.Talle.ToLower() == txt ||
                    v.Color.ToLower().Contains(txt)
                ))
                .Take(25)
                .ToList();

            SugerenciasVariantes.Clear();
            foreach (var r in resultados) SugerenciasVariantes.Add(r);
        }
        catch
        {
            // A failed query shows no suggestions rather than those of an earlier text.
            SugerenciasVariantes.Clear();
        }
        OnPropertyChanged(nameof(TieneSugerencias));
    }

    /// <summary>
    /// Adds one unit of a variant: an existing line for the same variant Id is increased, otherwise
    /// a new line is built from the variant.
    /// </summary>
    public void AgregarVarianteAlCarrito(ArticuloVariante variante)
    {
        var existente = Carrito.FirstOrDefault(c => c.ArticuloVarianteId == variante.Id);
        if (existente != null)
        {
            existente.Cantidad += 1;
        }
        else
        {
            // Price and stock are copied at the moment of adding, so later changes to the variant
            // do not reach this line.
            var item = new CartItemModel
            {
                ArticuloVarianteId = variante.Id,
                CodigoEstilo = variante.Articulo?.CodigoEstilo ?? "",
                Descripcion = variante.Articulo?.Descripcion ?? "Prenda",
                Marca = variante.Articulo?.Marca?.Nombre ?? "",
                Talle = variante.Talle,
                Color = variante.Color,
                CodigoBarras = variante.CodigoBarras,
                StockDisponible = variante.StockActual,
                PrecioUnitario = variante.PrecioFinal,
                Cantidad = 1
            };
            Carrito.Add(item);
        }

        // Clearing the text also runs BuscarPrendas through the setter, which empties the
        // suggestions because the text is shorter than 2 characters.
        BusquedaTexto = string.Empty;
        SugerenciasVariantes.Clear();
        OnPropertyChanged(nameof(TieneSugerencias));
        CalcularTotales();
    }

    /// <summary>
    /// Handles Enter in the search box: an exact active barcode is added first, and otherwise a
    /// single remaining suggestion is added.
    /// </summary>
    public void ProcesarEntradaCodigo()
    {
        if (string.IsNullOrWhiteSpace(BusquedaTexto)) return;

        try
        {
            using var db = new AppDbContext();
            var codigo = BusquedaTexto.Trim();
            // The trimmed text is compared to the barcode exactly, without lowering its case as
            // BuscarPrendas does.
            var v = db.ArticuloVariantes
                .Include(x => x.Articulo).ThenInclude(a => a.Marca)
                .FirstOrDefault(x => x.CodigoBarras == codigo && x.Activo);

            // When neither case applies, nothing is added and the search text stays for the user
            // to refine.
            if (v != null)
            {
                AgregarVarianteAlCarrito(v);
            }
            else if (SugerenciasVariantes.Count == 1)
            {
                AgregarVarianteAlCarrito(SugerenciasVariantes.First());
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Error al buscar el código: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Only raises change notifications; the values themselves are computed when the view reads the
    /// properties.
    /// </summary>
    public void CalcularTotales()
    {
        OnPropertyChanged(nameof(Subtotal));
        OnPropertyChanged(nameof(DescuentoMonto));
        OnPropertyChanged(nameof(Total));
        OnPropertyChanged(nameof(Vuelto));
    }

    /// <summary>
    /// Returns true only after the sale is committed; every refusal or error shows a message,
    /// returns false and leaves the cart untouched.
    /// </summary>
    public bool CompletarVenta(string metodoPago, decimal montoAbonado, decimal tarjeta = 0, decimal transfer = 0, decimal ctaCte = 0)
    {
        if (!Carrito.Any())
        {
            System.Windows.MessageBox.Show("El carrito está vacío. Agregue prendas para vender.", "Aviso", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return false;
        }

        // Cash must cover the total: an amount received below it is refused before anything is
        // saved, so the sale is never booked as fully paid in cash.
        if (metodoPago == "Efectivo" && montoAbonado < Total)
        {
            System.Windows.MessageBox.Show($"El monto recibido (${montoAbonado:N0}) es menor al total a cobrar (${Total:N0}).", "Monto insuficiente", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return false;
        }

        try
        {
            using var db = new AppDbContext();

            // Without a stored configuration a default one is used, which also decides the stock
            // rule and is passed to the printer.
            var config = db.Configuraciones.FirstOrDefault() ?? new ConfiguracionComercio();
            // With sales without stock turned off, a line asking for more than its variant holds
            // refuses the whole sale before anything is saved, and the cart stays as it is.
            if (!config.PermitirVentasSinStock)
            {
                foreach (var item in Carrito)
                {
                    // Reads the current stock from the database rather than the copy kept in the
                    // cart line; a variant that no longer exists yields null and is not checked.
                    var stock = db.ArticuloVariantes.Where(v => v.Id == item.ArticuloVarianteId).Select(v => (int?)v.StockActual).FirstOrDefault();
                    if (stock.HasValue && item.Cantidad > stock.Value)
                    {
                        System.Windows.MessageBox.Show($"No hay stock suficiente de '{item.Descripcion}' (Talle {item.Talle}, Color {item.Color}): disponible {stock.Value}, solicitado {item.Cantidad}.", "Stock insuficiente", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                        return false;
                    }
                }
            }

            // Sales attach to the first session whose state is Abierta.
            var sesion = db.CajaSesiones.FirstOrDefault(sx => sx.Estado == "Abierta");
            if (sesion == null)
            {
                // A session opened here starts with an initial amount of 0 and is saved at once so
                // that its Id can be used by the sale.
                sesion = new CajaSesion
                {
                    FechaApertura = DateTime.Now,
                    UsuarioAperturaId = _main.UsuarioActual!.Id,
                    MontoInicial = 0,
                    Estado = "Abierta"
                };
                db.CajaSesiones.Add(sesion);
                db.SaveChanges();
                _main.CajaAbierta = true;
            }

            // The ticket number is the date as six digits, a hyphen and a number from 1000 to
            // 9998, since the upper bound of Next is exclusive.
            var numeroTicket = $"{DateTime.Now:yyMMdd}-{new Random().Next(1000, 9999)}";
            // Cash sales record the total as cash, mixed sales record the amount handed over, and
            // any other method records 0.
            var venta = new Venta
            {
                NumeroTicket = numeroTicket,
                FechaHora = DateTime.Now,
                ClienteId = ClienteSeleccionado?.Id,
                UsuarioId = _main.UsuarioActual!.Id,
                CajaSesionId = sesion.Id,
                Subtotal = Subtotal,
                DescuentoPorcentaje = DescuentoPorcentaje,
                DescuentoMonto = DescuentoMonto,
                Total = Total,
                MetodoPago = metodoPago,
                MontoEfectivo = metodoPago == "Efectivo" ? Total : (metodoPago == "Mixto" ? montoAbonado : 0),
                MontoTarjeta = tarjeta,
                MontoTransferencia = transfer,
                MontoCuentaCorriente = ctaCte,
                MontoEntregado = montoAbonado,
                Vuelto = Math.Max(0, montoAbonado - Total),
                Estado = "Completada"
            };

            foreach (var item in Carrito)
            {
                venta.Detalles.Add(new DetalleVenta
                {
                    ArticuloVarianteId = item.ArticuloVarianteId,
                    Descripcion = item.Descripcion,
                    Talle = item.Talle,
                    Color = item.Color,
                    CodigoBarras = item.CodigoBarras,
                    Cantidad = item.Cantidad,
                    PrecioUnitario = item.PrecioUnitario
                });

                // Stock is lowered by the sold quantity; it can go negative only when
                // PermitirVentasSinStock is on (checked above). A variant that is no longer in the
                // database is sold without any stock change.
                var variante = db.ArticuloVariantes.FirstOrDefault(v => v.Id == item.ArticuloVarianteId);
                if (variante != null)
                {
                    variante.StockActual -= item.Cantidad;
                }
            }

            // Credit is added to the customer's account only for a positive amount and a selected
            // customer with an Id above 0.
            if (ctaCte > 0 && ClienteSeleccionado != null && ClienteSeleccionado.Id > 0)
            {
                var dbCli = db.Clientes.FirstOrDefault(c => c.Id == ClienteSeleccionado.Id);
                if (dbCli != null)
                {
                    dbCli.SaldoCuentaCorriente += ctaCte;
                    // Keeps the selected customer's balance current for the next credit limit check.
                    ClienteSeleccionado.SaldoCuentaCorriente = dbCli.SaldoCuentaCorriente;
                }
            }

            // Single-method sales add the whole total to that method's session total, while mixed
            // sales add each part separately; an unknown method adds nothing.
            if (metodoPago == "Efectivo") sesion.TotalVentasEfectivo += Total;
            else if (metodoPago == "Tarjeta") sesion.TotalVentasTarjeta += Total;
            else if (metodoPago == "Transferencia") sesion.TotalVentasTransferencia += Total;
            else if (metodoPago == "Cuenta Corriente") sesion.TotalVentasCuentaCorriente += Total;
            else if (metodoPago == "Mixto")
            {
                sesion.TotalVentasEfectivo += venta.MontoEfectivo;
                sesion.TotalVentasTarjeta += tarjeta;
                sesion.TotalVentasTransferencia += transfer;
                sesion.TotalVentasCuentaCorriente += ctaCte;
            }

            db.Ventas.Add(venta);
            // First save assigns venta.Id, which the cash movement below needs. Both saves commit
            // together, so if either fails nothing of the sale is stored and the cart is kept.
            using var transaccion = db.Database.BeginTransaction();
            db.SaveChanges();

            // The cash movement records the whole total under the sale's method, and its user
            // falls back to 1 when no current user is set.
            db.MovimientosCaja.Add(new MovimientoCaja
            {
                CajaSesionId = sesion.Id,
                VentaId = venta.Id,
                FechaHora = DateTime.Now,
                Tipo = metodoPago == "Efectivo" ? "Venta Efectivo" : $"Venta {metodoPago}",
                Concepto = $"Ticket #{numeroTicket} ({metodoPago}) - {Carrito.Count} prendas",
                Monto = Total,
                MetodoPago = metodoPago,
                UsuarioId = _main.UsuarioActual?.Id ?? 1
            });

            db.SaveChanges();
            transaccion.Commit();

            // The sale is stored from here on, so a printing failure only warns: keeping the cart
            // would let the same sale be charged and saved again.
            try
            {
                PrintService.ImprimirTicket(venta, config);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("La venta se registró, pero no se pudo imprimir el ticket: " + ex.Message, "Aviso de Impresión", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }

            // Cart and amounts are reset once the sale is saved; an exception before that keeps
            // the cart so the sale can be retried.
            Carrito.Clear();
            // Resetting the received amount and the discount through their setters refreshes
            // Vuelto and the other totals.
            MontoRecibido = 0;
            DescuentoPorcentaje = 0;
            CalcularTotales();

            return true;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show("Error al registrar la venta: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            return false;
        }
    }
}

/// <summary>
/// Plain data row with a concept, a quantity, a total amount and a profit; it holds no logic.
/// </summary>
public class ReporteFilaPrenda
{
    public string Concepto { get; set; } = string.Empty;
    public int Cantidad { get; set; }
    public decimal MontoTotal { get; set; }
    public decimal Ganancia { get; set; }
}
