CREATE TABLE [Sales].[dbo].[Orders] (Id INT PRIMARY KEY, ItemId INT NOT NULL);
GO
