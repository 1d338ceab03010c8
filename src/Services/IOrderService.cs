/*
 * Declares order storage and reporting: creating orders, reading them all, by id or within a date
 * range, and summing sales or tax over a range.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BoruSatisProgrami.Models;

namespace BoruSatisProgrami.Services
{
    public interface IOrderService
    {
        Task CreateOrderAsync(Order order);
        Task<List<Order>> GetAllOrdersAsync();
        Task<Order> GetOrderByIdAsync(int id);
        Task<List<Order>> GetOrdersByDateRangeAsync(DateTime startDate, DateTime endDate);
        Task<decimal> GetTotalSalesByDateRangeAsync(DateTime startDate, DateTime endDate);
        Task<decimal> GetTotalTaxByDateRangeAsync(DateTime startDate, DateTime endDate);
    }
}
