/*
 * Records a deleted or edited order line. A private helper copies the line's id, table,
 * description, current quantity and current price as the old values, and stamps the local time.
 * The two public factories then set the type and, for edits, the new quantity and price.
 * OperatorId and RegisterId are not filled by any factory.
 */
using System;

namespace Talretor.Tablets.Domain.Logs
{
    public class LogLine
    {
        public enum Types
        {
            Delete = 0,
            Edit = 1,
        }

        public int LineId { get; set; }
        public DateTime DateTime { get; set; }
        public string OperatorId { get; set; }
        public int TableId { get; set; }
        public Types Type { get; set; }
        public string Description { get; set; }
        public double NewQuantity { get; set; }
        public double OldQuantity { get; set; }
        public double NewPrice { get; set; }
        public double OldPrice { get; set; }
        public int RegisterId { get; set; }

        /// <summary>
        /// NewQuantity and NewPrice stay 0 for deletions.
        /// </summary>
        public static LogLine CreateDelete(OrderLine line)
        {
            var log = CreateLogLine(line);
            log.Type = Types.Delete;
            return log;
        }

        public static LogLine CreateEditLine(OrderLine line, double newQuantity, double newPrice)
        {
            var log = CreateLogLine(line);
            log.Type = Types.Edit;
            log.NewQuantity = newQuantity;
            log.NewPrice = newPrice;
            return log;
        }

        /// <summary>
        /// Quantity.Value and Price.Value are read, so the line must already have both set.
        /// DateTime.Now is local time, not UTC.
        /// </summary>
        private static LogLine CreateLogLine(OrderLine line)
        {
            return new LogLine
            {
                DateTime = DateTime.Now,
                Description = line.ProductDescription,
                LineId = line.Id,
                TableId = line.TableId,
                OldQuantity = line.Quantity.Value,
                OldPrice = line.Price.Value,
            };
        }

        public LogLine()
        {
        }
    }
}
