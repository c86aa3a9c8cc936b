-- Shop C (Database1Entities3/5/6): schema and seed data for SQLite.
CREATE TABLE signups (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Email TEXT,
    Password TEXT
);
CREATE TABLE Products (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    Price TEXT,
    Image TEXT,
    IsDeleted TEXT
);
CREATE TABLE Electroes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT,
    Price TEXT,
    Color TEXT,
    Quality TEXT,
    Image TEXT,
    IsDeleted TEXT
);

-- The admin account that HomeController.Login compares with (ShopAdmin* settings), and a buyer
-- (buyer123); passwords are stored hashed (System.Web.Helpers.Crypto.HashPassword).
INSERT INTO signups (Email, Password) VALUES ('admin@mail.example', 'AG2mnBgQ/SEakbWJD2NPhaqmZkPGBdeWWKq5pw6UlrRTCK2LB2kF9Ye+0+rYq7C/6Q==');
INSERT INTO signups (Email, Password) VALUES ('buyer@mail.example', 'ABC9rAIHzcg1dwzNjcdiB608NEX3xZExzZ08NRG3q3aHECIvq+GivLQVmJ0973cmEQ==');

INSERT INTO Products (Name, Price, Image, IsDeleted) VALUES
('Denim Shirt', '35', 'shirt.png', 'No'),
('Summer Dress', '49', 'dress.png', 'No'),
('Leather Belt', '19', 'belt.png', 'No');

INSERT INTO Electroes (Name, Price, Color, Quality, Image, IsDeleted) VALUES
('Headphones', '59', 'Black', 'High', 'headphones.png', 'No'),
('Smart Watch', '129', 'Silver', 'Premium', 'watch.png', 'No');
