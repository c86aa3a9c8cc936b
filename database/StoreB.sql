-- Store B (MileraCommerceDbContext): schema and seed data for SQLite.
CREATE TABLE Product (
    ProductId INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    FullPrice DECIMAL NOT NULL,
    CurrentPrice DECIMAL NOT NULL,
    PercentOff INTEGER NOT NULL DEFAULT 0,
    ImagePath TEXT NOT NULL,
    StarRating INTEGER NOT NULL DEFAULT 0,
    ProductURL TEXT,
    Description TEXT
);
CREATE TABLE Customer (
    CustomerId INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerEmail TEXT NOT NULL,
    Address1 TEXT NOT NULL,
    Address2 TEXT,
    City TEXT NOT NULL,
    State TEXT NOT NULL,
    ZIPCode TEXT NOT NULL
);
CREATE TABLE User (
    UserId INTEGER PRIMARY KEY AUTOINCREMENT,
    FirstName TEXT NOT NULL,
    LastName TEXT NOT NULL,
    EmailAddress TEXT NOT NULL,
    Password TEXT NOT NULL,
    CustomerId INTEGER NOT NULL REFERENCES Customer(CustomerId)
);
CREATE TABLE Cart (
    CartId INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerId INTEGER NOT NULL REFERENCES Customer(CustomerId),
    IsCurrent INTEGER NOT NULL
);
CREATE TABLE CartProduct (
    CartProductId INTEGER PRIMARY KEY AUTOINCREMENT,
    CartId INTEGER NOT NULL REFERENCES Cart(CartId),
    ProductId INTEGER NOT NULL,
    Quantity INTEGER NOT NULL
);
CREATE TABLE BillingInformation (
    BillingId INTEGER PRIMARY KEY AUTOINCREMENT,
    FirstName TEXT NOT NULL,
    LastName TEXT NOT NULL,
    Address1 TEXT NOT NULL,
    Address2 TEXT,
    City TEXT NOT NULL,
    State TEXT NOT NULL,
    ZIPCode TEXT NOT NULL,
    CreditCard TEXT NOT NULL,
    CVC TEXT,
    ExpMonth INTEGER NOT NULL,
    ExpYear INTEGER NOT NULL,
    UserId INTEGER NOT NULL,
    CustomerId INTEGER NOT NULL,
    CartId INTEGER
);
CREATE TABLE CustomerBilling (
    CustomerBillingId INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerId INTEGER NOT NULL,
    BillingId INTEGER NOT NULL
);

INSERT INTO Product (Name, FullPrice, CurrentPrice, PercentOff, ImagePath, StarRating, ProductURL, Description) VALUES
('Trail Backpack', 80.00, 80.00, 0, '/Content/IMG/backpack.png', 4, 'Product/Trail-Backpack', 'A 30 litre backpack for day hikes.'),
('Water Bottle', 20.00, 15.00, 25, '/Content/IMG/bottle.png', 5, 'Product/Water-Bottle', 'Insulated steel bottle, 750 ml.'),
('Camp Lantern', 40.00, 40.00, 0, '/Content/IMG/lantern.png', 3, 'Product/Camp-Lantern', 'Rechargeable LED lantern.'),
('Rain Jacket', 120.00, 84.00, 30, '/Content/IMG/jacket.png', 4, 'Product/Rain-Jacket', 'Light waterproof jacket.');

INSERT INTO Customer (CustomerEmail, Address1, Address2, City, State, ZIPCode) VALUES
('jane.doe@example.com', '12 Main Street', NULL, 'Springfield', 'IL', '62701');
INSERT INTO User (FirstName, LastName, EmailAddress, Password, CustomerId) VALUES
-- Password123, hashed as the sign-up stores it (System.Web.Helpers.Crypto.HashPassword)
('Jane', 'Doe', 'jane.doe@example.com', 'AFYfblbeyMyHFpDgDm5wN6wnBf3E3w2gkQ2k6BI5s/4Omw+W1XMFlbwVUO921eSqHw==', 1);
