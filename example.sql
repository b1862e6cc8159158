:setvar Db Sales
select o.Id, c.Name, sum(o.Total) as Total from $(Db).dbo.Orders o inner join dbo.Customers c on c.Id = o.CustomerId where o.Placed > getdate() - 30 group by o.Id, c.Name
GO
