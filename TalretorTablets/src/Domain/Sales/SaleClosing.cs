/*
 * Carries what is needed to close a sale on a table: which lines are charged and in what
 * quantities, plus each diner's payments and printing modifier. The lists are created in the
 * constructors and their setters are private. Callers fill them through AddLineSelection,
 * AddDinner and AddPayment, which validate arguments before adding.
 */
using System.Collections.Generic;
using Talretor.Util;

namespace Talretor.Tablets.Domain.Sales
{
    public class SaleClosing
    {
        public int TableId { get; set; }
        public int RegisterId { get; set; }
        public string DocumentType { get; set; }
        public double Tin { get; set; }
        public double Discount { get; set; }
        public IList<LineSelection> LineSelections { get; private set; }
        public IList<Dinner> Dinners { get; private set; }

        public SaleClosing()
        {
            LineSelections = new List<LineSelection>();
            Dinners = new List<Dinner>();
        }

        /// <summary>
        /// The id is checked here, and checked again by the LineSelection constructor, which also
        /// checks the quantity.
        /// </summary>
        public void AddLineSelection(int lineId, double quantity)
        {
            Guard.AgainstZeroOrNegative(lineId, "lineId");
            LineSelections.Add(new LineSelection(lineId, quantity));
        }

        public void AddDinner(Dinner dinner)
        {
            Guard.AgainstNull(dinner, "dinner");
            Dinners.Add(dinner);
        }
    }

    public class Payment
    {
        public string Method { get; private set; }
        public double Amount { get; private set; }

        /// <summary>
        /// Only the method is checked. Amount may be zero or negative.
        /// </summary>
        public Payment(string method, double amount)
        {
            Guard.AgainstNullOrEmpty(method, "method");
            Method = method;
            Amount = amount;
        }
    }

    public class PrintingModifierSelection
    {
        public int Quantity { get; set; }
        public string PrintingModifierId { get; set; }

        public PrintingModifierSelection()
        {
        }
    }

    public class LineSelection
    {
        public int Id { get; private set; }
        public double Quantity { get; private set; }

        public LineSelection(int id, double quantity)
        {
            Guard.AgainstZeroOrNegative(id, "id");
            Guard.AgainstNegative(quantity, "quantity");
            Id = id;
            Quantity = quantity;
        }
    }

    public class Dinner
    {
        public string ClientId { get; set; }

        public IList<Payment> Payments { get; private set; }

        public PrintingModifierSelection PrintingModifierSelection { get; set; }

        public Dinner()
        {
            Payments = new List<Payment>();
        }

        /// <summary>
        /// If the Payment constructor throws, nothing is added, because the exception comes before
        /// Add.
        /// </summary>
        public void AddPayment(string method, double amount)
        {
            Payments.Add(new Payment(method, amount));
        }
    }
}
