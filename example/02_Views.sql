CREATE VIEW [dbo].[OrderItems] AS
SELECT o.Id, i.Name FROM [Sales].[dbo].[Orders] o JOIN [Stock].[dbo].[Items] i ON i.Id = o.ItemId;
GO
